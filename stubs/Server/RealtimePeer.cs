// Stand-in for the game's server: the realtime TCP peer, one JSON message per CRLF line, rooms and relaying.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using MinoLioShared.RealtimeMessages;
using Newtonsoft.Json;

namespace MinoLioServer
{
	/// <summary>
	/// Answers a client's first heartbeat with its own userId (which makes the client ready),
	/// keeps the room each client JOINs, PINGs on joining and counts the PONGs, and relays generic
	/// messages to the other clients of the sender's room with clientFrom set. It never closes a
	/// connection first.
	/// </summary>
	public class RealtimePeer
	{
		class Connection
		{
			public int id;
			public StreamWriter writer;
			public bool greeted;
			public string room;
		}

		readonly List<Connection> connections = new List<Connection>();
		readonly List<TcpClient> clients = new List<TcpClient>();
		TcpListener listener;
		int nextId;

		public int Pongs { get; private set; }

		public int Start( int port )
		{
			listener = new TcpListener( IPAddress.Loopback, port );
			listener.Start();
			_ = Task.Run( Accept );
			return ( (IPEndPoint) listener.LocalEndpoint ).Port;
		}

		public void Stop()
		{
			listener.Stop();
			lock ( connections )
			{
				foreach ( var client in clients ) client.Close();
				clients.Clear();
			}
		}

		/// <summary>
		/// The rooms clients are in now ("room type" as the client joined it), one entry a client.
		/// </summary>
		public List<string> Rooms
		{
			get { lock ( connections ) return connections.Where( c => c.room != null ).Select( c => c.room ).ToList(); }
		}

		async Task Accept()
		{
			while ( true )
			{
				TcpClient client;
				try { client = await listener.AcceptTcpClientAsync(); }
				catch ( Exception ) { return; }
				_ = Task.Run( () => Serve( client ) );
			}
		}

		void Serve( TcpClient client )
		{
			var connection = new Connection { writer = new StreamWriter( client.GetStream(), new UTF8Encoding( false ) ) };
			lock ( connections )
			{
				connection.id = ++nextId;
				connections.Add( connection );
				clients.Add( client );
			}
			try
			{
				var reader = new StreamReader( client.GetStream(), Encoding.UTF8 );
				string line;
				while ( ( line = reader.ReadLine() ) != null )
					Handle( connection, line );
			}
			catch ( Exception e ) when ( e is IOException || e is ObjectDisposedException ) { }
			finally
			{
				lock ( connections )
				{
					connections.Remove( connection );
					clients.Remove( client );
				}
				client.Close();
			}
		}

		void Handle( Connection connection, string line )
		{
			RealtimeMessage message;
			try { message = JsonConvert.DeserializeObject<RealtimeMessage>( line, MinoLioStandInServer.WireSettings ); }
			catch ( JsonException ) { return; }

			if ( message is RealtimeMessageCommand command )
			{
				switch ( command.command )
				{
					case RealtimeMessageCommand.Join:
						lock ( connections ) connection.room = command.data;
						Send( connection, new RealtimeMessageCommand { command = RealtimeMessageCommand.Ping } );
						break;
					case RealtimeMessageCommand.Leave:
					case RealtimeMessageCommand.Disconnect:
						lock ( connections ) connection.room = null;
						break;
					case RealtimeMessageCommand.Pong:
						lock ( connections ) Pongs++;
						break;
				}
			}
			else if ( message is RealtimeMessageGeneric generic )
			{
				var relay = new RealtimeMessageGeneric { userId = generic.userId, clientFrom = connection.id, message = generic.message };
				List<Connection> others;
				lock ( connections ) others = connections.Where( c => c != connection && c.room != null && c.room == connection.room ).ToList();
				foreach ( var other in others ) Send( other, relay );
			}
			else if ( message != null && !connection.greeted )
			{
				connection.greeted = true;
				Send( connection, new RealtimeMessage { userId = message.userId } );
			}
		}

		static void Send( Connection connection, RealtimeMessage message )
		{
			string line = JsonConvert.SerializeObject( message, MinoLioStandInServer.WireSettings ) + RealtimeMessage.END_MESSAGE_TAG;
			try
			{
				lock ( connection.writer )
				{
					connection.writer.Write( line );
					connection.writer.Flush();
				}
			}
			catch ( Exception e ) when ( e is IOException || e is ObjectDisposedException ) { }
		}
	}
}
