using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Tests.Networking;

/// <summary>
/// Stands where the server should be, to give the client what the stand-in server never gives:
/// connections dropped or left hanging, or a fixed reply to every request. Counts connections.
/// </summary>
sealed class BrokenServer : IDisposable
{
	readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
	readonly List<TcpClient> held = new List<TcpClient>();
	int connections;

	public int Connections => Volatile.Read(ref connections);
	public string Url => "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";

	/// <summary>
	/// reply null: each connection is closed at once (hang false) or held open unanswered (hang true).
	/// </summary>
	public BrokenServer(string reply = null, bool hang = false)
	{
		listener.Start();
		Task.Run(async () =>
		{
			while (true)
			{
				TcpClient client;
				try { client = await listener.AcceptTcpClientAsync(); }
				catch (Exception) { return; }
				Interlocked.Increment(ref connections);
				lock (held) held.Add(client);
				if (!hang)
					_ = Task.Run(() => Answer(client, reply));
			}
		});
	}

	static void Answer(TcpClient client, string reply)
	{
		using (client)
		{
			if (reply == null)
				return;
			var stream = client.GetStream();
			var head = new StringBuilder();
			while (!head.ToString().EndsWith("\r\n\r\n"))
				head.Append((char)stream.ReadByte());
			var length = System.Text.RegularExpressions.Regex.Match(head.ToString(), @"Content-Length: (\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			for (int i = length.Success ? int.Parse(length.Groups[1].Value) : 0; i > 0; i--)
				stream.ReadByte();
			byte[] bytes = Encoding.UTF8.GetBytes(reply);
			stream.Write(bytes, 0, bytes.Length);
		}
	}

	/// <summary>
	/// A whole HTTP reply with this status line and body.
	/// </summary>
	public static string Http(string status, string body)
	{
		return "HTTP/1.1 " + status + "\r\nContent-Type: application/json\r\nContent-Length: " + Encoding.UTF8.GetByteCount(body) + "\r\nConnection: close\r\n\r\n" + body;
	}

	public void Dispose()
	{
		listener.Stop();
		lock (held) held.ForEach(c => c.Close());
	}
}
