// The example: does the host's part (builds what a scene would hold, runs frames, gives the player's
// input) and the game's part, one job a command.
using System;
using System.Diagnostics;
using System.Threading;
using EvvoVo;
using UnityEngine;

public static class Example
{
	public static void Main(string[] args)
	{
		switch (args.Length > 0 ? args[0] : string.Empty)
		{
			case "chat": Chat(args); break;
			default:
				Console.WriteLine("usage: Example chat HOST PORT ID NAME [MESSAGE...]");
				Environment.Exit(2);
				break;
		}
	}

	static void RunFrames(int ms)
	{
		for (Stopwatch clock = Stopwatch.StartNew(); clock.ElapsedMilliseconds < ms; Thread.Sleep(10))
			Engine.RunFrame();
	}

	static void Chat(string[] args)
	{
		NetConfig.chatHost = args[1];
		NetChatRoomTask room = new NetChatRoomTask(int.Parse(args[2]), uint.Parse(args[3]), args[4],
			(port, count) => Console.WriteLine("players in the room: " + count),
			(port, id, name, chat) => Console.WriteLine(name + " (" + id + "): " + chat));
		Networking.Instance.AddTask(room);
		for (int i = 5; i < args.Length; ++i)
			room.Send(args[i]);
		RunFrames(3000);
		room.Disconnect();
		RunFrames(100);
	}
}
