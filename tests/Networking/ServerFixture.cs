using System;
using System.IO;
using System.Reflection;
using MinoLioServer;
using TorvaRa.Networking;
using TorvaRa.Networking.UserIdentification;
using UnityEngine;
using Xunit;

namespace Tests.Networking;

/// <summary>
/// The stand-in server, started once for the networking tests on 127.0.0.1 on free ports.
/// </summary>
public sealed class ServerFixture : IDisposable
{
	public readonly MinoLioStandInServer Server = new MinoLioStandInServer();

	public ServerFixture()
	{
		Server.Start(0, 0);
	}

	public void Dispose()
	{
		Server.Stop();
	}
}

[CollectionDefinition("Networking")]
public class NetworkingCollection : ICollectionFixture<ServerFixture>
{
}

/// <summary>
/// Each test starts on a fresh engine with fresh player data, the client's settings pointing at the
/// stand-in server (the shipped asset's address is overridden in code) and gzip on both ways.
/// </summary>
[Collection("Networking")]
public abstract class NetworkingTest
{
	protected readonly MinoLioStandInServer Server;

	protected NetworkingTest(ServerFixture fixture)
	{
		Server = fixture.Server;
		Server.ClockSkewMs = 0;
		EngineHost.Reset();
		EngineHost.DataPath = Path.Combine(Path.GetTempPath(), "torvara-tests", Path.GetRandomFileName());
		// A new device, as a new process on that data folder reads its id.
		MKUserID.DeviceIdentifier.id = SystemInfo.deviceUniqueIdentifier;
		PointAt(Server.Url);
		SetSetting("compression", MinoLioSettings.CompressionMode.CompressAll);
		SetSetting("sendAttempts", 1);
		SetSetting("requestTimeoutSeconds", 10);
		MinoLioTime.SetTrustworthyWindow(86400000);
	}

	/// <summary>
	/// Sets the server and asset bundle addresses every build kind reads.
	/// </summary>
	protected static void PointAt(string url)
	{
		foreach (var name in new[] { "server", "assetBundleServer" })
		{
			object definition = Field(name).GetValue(MinoLioSettings.Instance);
			foreach (var address in new[] { "production", "staging", "localhost" })
				definition.GetType().GetField(address, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(definition, name == "server" ? url : url.TrimEnd('/'));
			Field(name).SetValue(MinoLioSettings.Instance, definition);
		}
	}

	protected static void SetSetting(string name, object value)
	{
		Field(name).SetValue(MinoLioSettings.Instance, value);
	}

	static FieldInfo Field(string name)
	{
		return typeof(MinoLioSettings).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
	}

	/// <summary>
	/// Steps frames until done, for up to ten seconds.
	/// </summary>
	protected static bool Run(Func<bool> done)
	{
		return EngineHost.RunUntil(done, 10f);
	}

	/// <summary>
	/// Reads the server's state under its lock, for a request that may still be in flight.
	/// </summary>
	protected T Peek<T>(Func<ServerState, T> read)
	{
		T value = default;
		Server.Edit(s => value = read(s));
		return value;
	}

	/// <summary>
	/// A user on the server, known to no device yet.
	/// </summary>
	protected string NewUser(string name = null)
	{
		string userId = Guid.NewGuid().ToString("N");
		Server.Edit(s => s.users[userId] = new UserRecord { name = name });
		return userId;
	}

	/// <summary>
	/// Makes the user the client's current user the way a returning player is recovered: by the
	/// id stored on the device.
	/// </summary>
	protected static void SignIn(string userId)
	{
		PlayerPrefs.SetString("MinoLio_UserID", userId);
		bool? done = null;
		MKUserID.Initialize(MKUserID.InitMode.RecoverOnly, success => done = success);
		Assert.True(Run(() => done != null));
		Assert.Equal(userId, MKUserID.CurrentUser?.userId);
	}

	/// <summary>
	/// Sends one request through the client and waits for its response.
	/// </summary>
	protected static MinoLio.Response Post(string endpoint, MKRequestBody body)
	{
		MinoLio.Response response = null;
		MinoLio.SendPostRequest(endpoint, null, body, r => response = r);
		Assert.True(Run(() => response != null));
		return response;
	}
}
