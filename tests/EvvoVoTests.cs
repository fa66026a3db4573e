/*
 * Unit tests for the networking library. They round-trip values through NetByteStream, check that
 * short reads log errors and return defaults, and exercise address and player state, RTT
 * averaging, a live chat relay through a local ChatServer, thread killing and config defaults.
 * Host.Log captures console output so a test can assert on what the library logged. Parallel runs
 * are disabled for the whole assembly because the tests change static state such as NetConfig
 * fields and the Console writers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using EvvoVo;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Sends both Console.Out and Console.Error into one StringWriter while the action runs, so errors
/// and warnings land in the same returned text.
/// </summary>
public static class Host
{
	public static string Log(Action action)
	{
		TextWriter oldOut = Console.Out, oldError = Console.Error;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		Console.SetError(log);
		// The finally block restores the previous writers even if the action throws. In that case
		// the exception propagates and no log is returned.
		try { action(); }
		finally
		{
			Console.SetOut(oldOut);
			Console.SetError(oldError);
		}
		return log.ToString();
	}
}

public class EvvoVoTests
{
	[Fact]
	public void ByteStreamReadsBackEveryTypeWritten()
	{
		// A nested stream holding the int 77 is written as a single value. It is read back further
		// down as a NetByteStream, and the 77 is then read out of that.
		NetByteStream inner = new NetByteStream();
		inner.Write(77);
		NetByteStream s = new NetByteStream(2);
		// A single params call writes every supported type in turn. The reads below must follow
		// the same order and types. 'ç' and "héllo" test non-ASCII text, and string.Empty tests a
		// zero-length string.
		s.Write((byte)1, (sbyte)-2, 'ç', true, (short)-3, (ushort)4, -5, 6u, -7L, 8UL, 1.5f, 2.5, "héllo", string.Empty,
			new byte[] { 9 }, new[] { "a", "b" }, new[] { 1, 2 }, new uint[] { 3 }, new short[] { 4 }, new float[] { 5 }, inner,
			new Vector2(1, 2), new Vector3(1, 2, 3), new Vector4(1, 2, 3, 4), new Color(1, 0, 0, 1), new Quaternion(0, 1, 0, 0),
			new PacketType(PacketClass.Session, 12));
		Assert.Equal((byte)1, s.Read<byte>());
		Assert.Equal((sbyte)-2, s.Read<sbyte>());
		Assert.Equal('ç', s.Read<char>());
		Assert.True(s.Read<bool>());
		Assert.Equal((short)-3, s.Read<short>());
		Assert.Equal((ushort)4, s.Read<ushort>());
		Assert.Equal(-5, s.Read<int>());
		Assert.Equal(6u, s.Read<uint>());
		Assert.Equal(-7L, s.Read<long>());
		Assert.Equal(8UL, s.Read<ulong>());
		Assert.Equal(1.5f, s.Read<float>());
		Assert.Equal(2.5, s.Read<double>());
		Assert.Equal("héllo", s.Read<string>());
		Assert.Equal(string.Empty, s.Read<string>());
		Assert.Equal(new byte[] { 9 }, s.Read<byte[]>());
		Assert.Equal(new[] { "a", "b" }, s.Read<string[]>());
		Assert.Equal(new[] { 1, 2 }, s.Read<int[]>());
		Assert.Equal(new uint[] { 3 }, s.Read<uint[]>());
		Assert.Equal(new short[] { 4 }, s.Read<short[]>());
		Assert.Equal(new float[] { 5 }, s.Read<float[]>());
		Assert.Equal(77, s.Read<NetByteStream>().Read<int>());
		Assert.Equal(new Vector2(1, 2), s.Read<Vector2>());
		Assert.Equal(new Vector3(1, 2, 3), s.Read<Vector3>());
		Assert.Equal(new Vector4(1, 2, 3, 4), s.Read<Vector4>());
		Assert.Equal(new Color(1, 0, 0, 1), s.Read<Color>());
		Assert.Equal(new Quaternion(0, 1, 0, 0), s.Read<Quaternion>());
		Assert.Equal(12, s.Read<PacketType>().GetPacketType());
		// Nothing is left to read, so each Read consumed exactly what its matching Write produced.
		Assert.Equal(0, s.GetLeftReadLength());

		// ClearWrite replaces the earlier contents, so the next read starts at the new value.
		s.ClearWrite(new[] { "c" });
		Assert.Equal(new[] { "c" }, s.Read<string[]>());
	}

	[Fact]
	public void ShortDataLogsAnErrorAndGivesTheDefault()
	{
		NetByteStream s = new NetByteStream();
		// Only a 2-byte short is stored. Reading a 4-byte int logs the Int32 error and returns 0.
		// The Vector3 and string reads that follow also return their defaults, and the string read
		// logs a length error.
		s.Write((short)1);
		string errors = Host.Log(() =>
		{
			Assert.Equal(0, s.Read<int>());
			Assert.Equal(Vector3.zero, s.Read<Vector3>());
			Assert.Equal(string.Empty, s.Read<string>());
		});
		Assert.Contains("System.Int32 - not enough data", errors);
		Assert.Contains("string length - not enough data", errors);

		// The int 100 is read as the byte[] length, but no data follows. The read logs the data
		// error and returns null.
		s.ClearWrite(100);
		Assert.Contains("byte[] data - not enough data", Host.Log(() => Assert.Null(s.Read<byte[]>())));

		// The values follow the NetPlayer layout: id, a flag, name, two uints and clan tag, then
		// -1 as the custom-param count. The negative size is logged and GetCustomParams comes back
		// empty.
		s.ClearWrite((short)1, false, "p", 0u, 0u, string.Empty, -1);
		Assert.Contains("array size -1", Host.Log(() => Assert.Empty(s.Read<NetPlayer>().GetCustomParams())));
	}

	[Fact]
	public void AddressSetsItsPublicPartAndReadsBack()
	{
		NetAddress a = new NetAddress("127.0.0.2", 1000, string.Empty, 0);
		// SetPublicAddress takes "ip:port", and its endpoint appears after the slash in ToString.
		a.SetPublicAddress("127.0.0.3:2000");
		Assert.Equal("127.0.0.2:1000/127.0.0.3:2000", a.ToString());

		NetByteStream s = new NetByteStream();
		s.Write(a);
		NetAddress b = s.Read<NetAddress>();
		Assert.True(a.IsEqual(b));
		// Changing only the port through the two-argument overload makes IsEqual false, so
		// equality includes that endpoint.
		b.SetPublicAddress("127.0.0.3", 2001);
		Assert.False(a.IsEqual(b));

		// A string with no port leaves the address unchanged.
		a.SetPublicAddress("no-port");
		Assert.Equal("127.0.0.2:1000/127.0.0.3:2000", a.ToString());

		// Setting it to the same endpoint as the first pair collapses ToString to one endpoint and
		// leaves privateIP empty.
		a.SetPublicAddress("127.0.0.2:1000");
		Assert.Equal("127.0.0.2:1000", a.ToString());
		Assert.Equal(string.Empty, a.privateIP);
	}

	[Fact]
	public void PlayerConnectsMigratesLeavesAndReadsBack()
	{
		NetSession session = new NetSession();
		NetPlayer host = new NetPlayer(session, 1, true, true, "host", 11, 22, "TAG", new[] { "x" });
		NetPlayer guest = new NetPlayer(session, 2, false, false, "guest", 0, 0, string.Empty, null);
		session.AddPlayer(host);
		session.AddPlayer(guest);

		guest.InitConnectingAddress(new NetAddress("127.0.0.2", 1000, "127.0.0.3", 2000));
		Assert.Equal("127.0.0.3:2000", guest.GetConnectingEndPoint1().ToString());
		Assert.Equal("127.0.0.2:1000", guest.GetConnectingEndPoint2().ToString());
		// Choosing the connected endpoint clears the connecting endpoints.
		guest.InitConnectedAddress(guest.GetConnectingEndPoint2());
		Assert.Equal("127.0.0.2:1000", guest.GetConnectedEndPoint().ToString());
		Assert.Null(guest.GetConnectingEndPoint1());

		host.AddPlayerConnectedDirectly(2);
		Assert.True(host.IsPlayerConnectedDirectly(2));
		// The probes 100 and 200 average to 150.
		host.AddRTTProbe(100);
		host.AddRTTProbe(200);
		Assert.Equal(150, host.GetRTT());

		// OnHostMigrated is called on every player, after which the guest reports server and the
		// old host reports client.
		host.OnHostMigrated(2);
		guest.OnHostMigrated(2);
		Assert.True(guest.IsServer());
		Assert.True(host.IsClient());

		// Destroy removes the guest from the session's players and from the host's
		// direct-connection set. After that, GetRTT on the guest logs "not valid".
		guest.Destroy(SessionDestroyCause.Disconnected);
		Assert.True(guest.IsDestroyed());
		Assert.DoesNotContain(guest, session.GetPlayers());
		Assert.False(host.IsPlayerConnectedDirectly(2));
		Assert.Contains("not valid", Host.Log(() => guest.GetRTT()));

		NetByteStream s = new NetByteStream();
		s.Write(host);
		NetPlayer copy = s.Read<NetPlayer>();
		// InitDeserialized attaches the copy to the session. The object arrays compare boxed types
		// too, so the id must be a short and the account and clan ids must be uints.
		copy.InitDeserialized(session);
		Assert.Equal(new object[] { (short)1, "host", 11u, 22u, "TAG", "x" },
			new object[] { copy.GetPlayerID(), copy.GetName(), copy.GetPlayerAccountUID(), copy.GetPlayerClanId(), copy.GetPlayerClanTag(), copy.GetCustomParams()[0] });
	}

	[Fact]
	public void PlayerConnectingEndPointsFollowTheAddressesThatItHas()
	{
		NetPlayer p = new NetPlayer(new NetSession(), 1, false, false, "p", 0, 0, string.Empty, null);
		// The same endpoint given twice yields no endpoint 2. An empty second pair yields only
		// endpoint 1, and a default NetAddress yields no endpoint 1.
		p.InitConnectingAddress(new NetAddress("127.0.0.2", 1000, "127.0.0.2", 1000));
		Assert.Null(p.GetConnectingEndPoint2());
		p.InitConnectingAddress(new NetAddress("127.0.0.2", 1000, string.Empty, 0));
		Assert.Equal("127.0.0.2:1000", p.GetConnectingEndPoint1().ToString());
		Assert.Null(p.GetConnectingEndPoint2());
		p.InitConnectingAddress(new NetAddress());
		Assert.Null(p.GetConnectingEndPoint1());
	}

	[Fact]
	public void RttIsTheAverageOfTheLastProbes()
	{
		int old = NetConfig.playerRTTProbesCount;
		// With a window of 2, only the last two probes count: (200 + 600) / 2 = 400, so the first
		// probe of 100 is dropped. The setting is restored before the assert so that a failure
		// cannot leave it changed.
		NetConfig.playerRTTProbesCount = 2;
		NetPlayer p = new NetPlayer(new NetSession(), 1, false, false, "p", 0, 0, string.Empty, null);
		p.AddRTTProbe(100);
		p.AddRTTProbe(200);
		p.AddRTTProbe(600);
		NetConfig.playerRTTProbesCount = old;
		Assert.Equal(400, p.GetRTT());
	}

	[Fact]
	public void ChatRoomRelaysChatsAndCountsOnTheGameThread()
	{
		ChatServer server = new ChatServer();
		// The test reads the listening port from server.Port instead of assuming a fixed one.
		server.Start(0);
		NetConfig.chatHost = "127.0.0.1";
		List<string> heard = new List<string>();
		List<int> counts = new List<int>();
		// The game thread is captured so that the trailing "True" in each heard line proves the
		// chat callbacks ran on the thread that pumps frames.
		Thread game = Thread.CurrentThread;
		NetChatRoomTask alice = new NetChatRoomTask(server.Port, 1, "alice", null, null);
		NetChatRoomTask bob = new NetChatRoomTask(server.Port, 2, "bob", (port, n) => counts.Add(n),
			(port, id, name, chat) => heard.Add(port + " " + id + " " + name + " " + chat + " " + (Thread.CurrentThread == game)));
		Networking.Instance.AddTask(bob);
		// Waiting until Bob sees a count of 1 before Alice joins fixes the count sequence: 1 with
		// Bob alone, 2 when Alice joins, 1 when she leaves.
		Assert.True(Example.RunFramesUntil(() => counts.Contains(1), 5000));
		Networking.Instance.AddTask(alice);
		// Text containing ": " arrives unchanged, name and id are reported separately, and the two
		// messages keep their order.
		alice.Send("hi: bob");
		alice.Send("again");
		Assert.True(Example.RunFramesUntil(() => heard.Count == 2, 5000));
		Assert.Equal(server.Port + " 1 alice hi: bob True", heard[0]);
		Assert.Equal(server.Port + " 1 alice again True", heard[1]);
		alice.Disconnect();
		Assert.True(Example.RunFramesUntil(() => counts.Count == 3, 5000));
		Assert.Equal(new[] { 1, 2, 1 }, counts);
		bob.Disconnect();
		server.Stop();
	}

	[Fact]
	public void ThreadRunsWaitsAndIsKilled()
	{
		// Initialize runs before CreateThread. The loop never ends on its own, so only Kill stops
		// it.
		NetThread_Generic.Initialize();
		int ticks = 0;
		NetThread thread = null;
		thread = NetThread.CreateThread(() =>
		{
			while (true)
			{
				Interlocked.Increment(ref ticks);
				// The lambda reads the captured variable, which has been assigned before Start
				// runs.
				thread.WaitInsideThread(1);
			}
		});
		thread.Start();
		Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref ticks) > 0, 5000));
		thread.Kill();
		// After Kill the test waits, samples the counter, waits again and expects no change, which
		// proves the loop stopped.
		thread.WaitMainThread(50);
		int after = Volatile.Read(ref ticks);
		thread.WaitMainThread(50);
		Assert.Equal(after, Volatile.Read(ref ticks));
	}

	[Fact]
	public void SessionAndLanParamsTakeTheirDefaultsFromNetConfig()
	{
		int old = NetConfig.defaultSessionLanBroadcastPort1;
		NetConfig.defaultSessionLanBroadcastPort1 = 40001;
		// The constructors take NetConfig values at construction time, so the port set before them
		// stays in the object after the restore.
		NetCreateSessionParams session = new NetCreateSessionParams();
		NetLANDiscoveryParams lan = new NetLANDiscoveryParams();
		NetConfig.defaultSessionLanBroadcastPort1 = old;
		Assert.Equal(40001, session.lanBroadcastPort1);
		Assert.Equal(NetConfig.defaultSessionGamePort, session.gamePort);
		Assert.Equal(NetConfig.defaultLanDiscoveryTimeoutMs, lan.discoveryTimeoutMs);

		NetLANDiscoveryParams copy = new NetLANDiscoveryParams();
		// Copy takes all four fields from the source.
		copy.Copy(new NetLANDiscoveryParams { lanBroadcastPort1 = 1, lanBroadcastPort2 = 2, lanBroadcastMulticastGroup2 = "g", discoveryTimeoutMs = 3 });
		Assert.Equal(new object[] { 1, 2, "g", 3 }, new object[] { copy.lanBroadcastPort1, copy.lanBroadcastPort2, copy.lanBroadcastMulticastGroup2, copy.discoveryTimeoutMs });
	}
}
