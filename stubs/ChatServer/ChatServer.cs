// Plain stand-in for the chat room server: one room on one port, on 127.0.0.1 only. Each message is a
// 4-character ASCII length and a UTF-8 body; a client's first body is ":id:name:text", every message is
// relayed to all as ":id:name:text", and ":CNT=n" goes to all when a client comes or goes.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class ChatServer
{
	class Client
	{
		public TcpClient tcp;
		public NetworkStream stream;
		public string id = string.Empty;
		public string name = string.Empty;
		public bool named;
	}

	TcpListener listener;
	List<Client> clients = new List<Client>();

	public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

	public static void Main(string[] args)
	{
		if (args.Length != 1)
		{
			Console.WriteLine("usage: ChatServer PORT");
			Environment.Exit(2);
		}
		ChatServer server = new ChatServer();
		server.Start(int.Parse(args[0]));
		Console.WriteLine("ChatServer on 127.0.0.1:" + server.Port);
		Thread.Sleep(Timeout.Infinite);
	}

	public void Start(int port)
	{
		listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		new Thread(AcceptLoop) { IsBackground = true }.Start();
	}

	public void Stop()
	{
		listener.Stop();
		lock (clients)
		{
			foreach (Client c in clients)
				c.tcp.Close();
			clients.Clear();
		}
	}

	void AcceptLoop()
	{
		try
		{
			while (true)
			{
				Client c = new Client();
				c.tcp = listener.AcceptTcpClient();
				c.stream = c.tcp.GetStream();
				int count;
				lock (clients)
				{
					clients.Add(c);
					count = clients.Count;
				}
				Console.WriteLine("came: " + c.tcp.Client.RemoteEndPoint + ", players " + count);
				SendToAll(":CNT=" + count);
				new Thread(() => ClientLoop(c)) { IsBackground = true }.Start();
			}
		}
		catch (SocketException) { }
		catch (ObjectDisposedException) { }
	}

	void ClientLoop(Client c)
	{
		try
		{
			byte[] header = new byte[4];
			while (ReadFull(c.stream, header))
			{
				int length;
				if (!int.TryParse(Encoding.ASCII.GetString(header).Trim(), out length) || length < 0 || length > 512)
					break;
				byte[] body = new byte[length];
				if (!ReadFull(c.stream, body))
					break;
				string text = Encoding.UTF8.GetString(body);
				if (!c.named)
				{
					c.named = true;
					string[] parts = text.Split(new char[] { ':' }, 4);
					if (parts.Length == 4 && parts[0].Length == 0)
					{
						c.id = parts[1];
						c.name = parts[2];
						text = parts[3];
					}
				}
				Console.WriteLine(c.name + " (" + c.id + "): " + text);
				SendToAll(":" + c.id + ":" + c.name + ":" + text);
			}
		}
		catch (Exception) { }
		int count;
		lock (clients)
		{
			if (!clients.Remove(c))
				return;
			count = clients.Count;
		}
		c.tcp.Close();
		Console.WriteLine("went: " + c.name + " (" + c.id + "), players " + count);
		SendToAll(":CNT=" + count);
	}

	static bool ReadFull(NetworkStream stream, byte[] buffer)
	{
		for (int got = 0, n; got < buffer.Length; got += n)
			if ((n = stream.Read(buffer, got, buffer.Length - got)) <= 0)
				return false;
		return true;
	}

	void SendToAll(string text)
	{
		byte[] body = Encoding.UTF8.GetBytes(text);
		if (body.Length > 512)
			Array.Resize(ref body, 512);
		byte[] message = Encoding.ASCII.GetBytes(body.Length.ToString().PadLeft(4));
		Array.Resize(ref message, 4 + body.Length);
		body.CopyTo(message, 4);
		lock (clients)
		{
			foreach (Client c in clients)
			{
				try { c.stream.Write(message, 0, message.Length); }
				catch (Exception) { }
			}
		}
	}
}
