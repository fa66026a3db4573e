/*
 * Keeps one TCP chat connection to NetConfig.chatHost on a given port, driven by repeated calls to
 * Step. Send queues strings under a lock. Each Step connects if needed and writes at most one
 * queued message, framed as a space-padded ASCII length header followed by a UTF-8 body. It then
 * drains available bytes into readStream and parses as many complete frames as are buffered.
 * Parsed frames are player-count updates or chat lines, handed to the callbacks through
 * Networking.Instance.RunOnGameThread. Once disconnect is set, by Disconnect or by a caught
 * connect or I/O exception, the next Step closes the stream and client and returns false.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace EvvoVo
{
	public class NetChatRoomTask : NetTask
	{
		//header and body get into one package, which is less then	MTU
		protected static int header_length = 4;
		/// <summary>
		/// The largest body, 512, becomes the header " 512", which fits the 4-byte header.
		/// </summary>
		protected static int max_body_length = 512;

		protected int port = 0;
		protected uint playerID = 0;
		protected string playerName = String.Empty;

		protected Action<int, int> changedPlayersCallback = null;
		protected Action<int, uint, string, string> chatCallback = null;

		public NetChatRoomTask(int _port, uint _playerID, string _playerName, Action<int, int> _changedPlayersCallback, Action<int, uint, string, string> _chatCallback)
		{
			port = _port;
			playerID = _playerID;
			playerName = _playerName;

			changedPlayersCallback = _changedPlayersCallback;
			chatCallback = _chatCallback;
		}

		public int GetPort()
		{
			return port;
		}

		/// <summary>
		/// Step checks this on every call; volatile so that a value set by another thread is seen.
		/// </summary>
		protected volatile bool disconnect = false;
		public void Disconnect()
		{
			disconnect = true;
		}

		protected List<string> sendQueue = new List<string>();
		protected object sendMutex = new object();
		public void Send(string chat)
		{
			lock(sendMutex) {
				sendQueue.Add(chat);
			}
		}

		protected int currBodySize = 0;

		protected TcpClient tcpClient = null;
		protected NetworkStream netStream = null;

		/// <summary>
		/// Only the first outgoing message carries the ":id:name:" prefix.
		/// </summary>
		protected bool firstSend = true;

		protected NetByteStream writeStream = new NetByteStream();

		protected byte[] readBuff = new byte[1024];
		protected NetByteStream readStream = new NetByteStream();

		/// <summary>
		/// Switches between expecting a header and expecting a body; currBodySize keeps the pending
		/// body length across Steps while the body is still arriving.
		/// </summary>
		protected bool readHeader = true;

		public bool Step()
		{
			// Connects lazily on the first Step. Nothing here clears disconnect, so a task that
			// has disconnected never reconnects.
			if(!disconnect && tcpClient == null) {
				try {
					tcpClient = new TcpClient(NetConfig.chatHost, port);
					netStream = tcpClient.GetStream();
				}
				catch(System.Exception e) {
					Networking.InternalLogError("NetChatRoomTask: TcpClient connect exception " + e);
					disconnect = true;
				}
			}

			if(!disconnect && tcpClient != null && netStream != null && netStream.CanWrite) {
				string sendChat = String.Empty;
				lock(sendMutex) {
					// Takes the oldest queued message, so each Step sends at most one message in
					// FIFO order.
					if(sendQueue.Count > 0) {
						sendChat = sendQueue[0];
						sendQueue.RemoveAt(0);
					}
				}

				if(sendChat.Length > 0) {
					try {
						PrepareWriteStream(sendChat);
						netStream.Write(writeStream.GetData(), 0, writeStream.GetLength());
						writeStream.Clear();
					}
					catch(System.Exception e) {
						Networking.InternalLogError("NetChatRoomTask: TcpClient Write exception " + e);
						disconnect = true;
					}
				}
			}

			if(!disconnect && tcpClient != null && netStream != null && netStream.CanRead && netStream.DataAvailable) {
				try {
					while(netStream.DataAvailable) {
						int read = netStream.Read(readBuff, 0, readBuff.Length);

						readStream.WriteRawBytes(readBuff, read);
					}
				}
				catch(System.Exception e) {
					Networking.InternalLogError("NetChatRoomTask: TcpClient Read exception " + e);
					disconnect = true;
				}

				// Parsing repeats while bytes remain and the last pass consumed some. It stops
				// when only part of a frame is buffered, which is finished on a later Step.
				int leftBefore;
				do {
					leftBefore = readStream.GetLeftReadLength();
					ProcessReadStream();
				} while(readStream.GetLeftReadLength() > 0 && readStream.GetLeftReadLength() < leftBefore);
			}

			if(disconnect) {
				if(netStream != null) {
					netStream.Close();
					netStream = null;
				}
				if(tcpClient != null) {
					tcpClient.Close();
					tcpClient = null;
				}
				return false;
			}

			return true;
		}

		protected void PrepareWriteStream(string sendChat)
		{
			//when send first time, prepare player name stuff
			if(firstSend) {
				firstSend = false;

				//player id & name sending stuff...
				sendChat = ":" + playerID + ":" + playerName + ":" + sendChat;
			}

			byte[] body = System.Text.Encoding.UTF8.GetBytes(sendChat);
			// Bodies longer than 512 bytes are logged and cut to their first 512 bytes.
			if(body.Length > max_body_length) {
				Networking.InternalLogError("NetChatRoomTask: send chat length in UTF8 should be no more then " + max_body_length);
				byte[] newBody = new byte[max_body_length];
				System.Array.Copy(body, 0, newBody, 0, max_body_length);
				body = newBody;
			}

			string bodyLength = body.Length.ToString();
			// For example, a 37-byte body gives "37", which is padded to "  37".
			while(bodyLength.Length < header_length) {
				bodyLength = " " + bodyLength;
			}
			byte[] header = System.Text.Encoding.UTF8.GetBytes(bodyLength);

			writeStream.Clear();
			writeStream.WriteRawBytes(header);
			writeStream.WriteRawBytes(body);
		}

		protected void ProcessReadStream()
		{
			//parse header:: length = 4::ascii num 
			if(readHeader && readStream.GetLeftReadLength() >= header_length) {
				string headerStr = String.Empty;
				for(int i = 0; i < header_length; i++) {
					headerStr += (char)readStream.Read<byte>();
				}
				// Trim removes the padding. A header that cannot be parsed gives a zero-length
				// body, so the next frame boundary is assumed right after the header.
				headerStr = headerStr.Trim();

				if(!int.TryParse(headerStr, out currBodySize)) {
					currBodySize = 0;
				}

				readHeader = false;
			}

			//parse body:: length = converted header
			if(!readHeader && readStream.GetLeftReadLength() >= currBodySize) {
				byte[] rawData = new byte[currBodySize];
				for(int i = 0; i < currBodySize; i++) {
					rawData[i] = readStream.Read<byte>();
				}

				readHeader = true;
				currBodySize = 0;

				//callback or inGameThread to action
				string readData = System.Text.Encoding.UTF8.GetString(rawData, 0, rawData.Length);

				//preapre to ProcessReadChat
				ProcessReadChat(readData);
			}

			if(readStream.GetLeftReadLength() == 0) {
				readStream.Clear();
			}
		}

		protected void ProcessReadChat(string readChat)
		{
			// For example, ":CNT=7" reports 7 players. If the number cannot be parsed, the count
			// stays 0.
			if(readChat.Length > 5 && readChat.Substring(0, 5) == ":CNT=") {
				//player count...
				int playersCnt = 0;
				int.TryParse(readChat.Substring(5), out playersCnt);

				// The callback runs on the game thread, with playersCnt captured by the lambda.
				Networking.Instance.RunOnGameThread(() => {
					if(changedPlayersCallback != null) {
						changedPlayersCallback(port, playersCnt);
					}
				});
			}
			else {
				//player id & name
				uint playerId = 0;
				string playerName = String.Empty;
				string chat = String.Empty;

				// For example, ":42:Ann:hi" yields id 42, name "Ann" and chat "hi". Text without
				// both colons is passed through whole as chat, with id 0 and an empty name.
				if(readChat.Length > 1 && readChat[0] == ':') {
					//extract playerName
					int firstColonIdx = readChat.IndexOf(':', 1);
					if(firstColonIdx >= 0) {
						int secondColonIdx = readChat.IndexOf(':', firstColonIdx + 1);
						if(secondColonIdx >= 0) {
							uint.TryParse(readChat.Substring(1, firstColonIdx - 1), out playerId);
							playerName = readChat.Substring(firstColonIdx + 1, secondColonIdx - firstColonIdx - 1);
							chat = readChat.Substring(secondColonIdx + 1);
						} else {
							chat = readChat;
						}
					}
					else {
						chat = readChat;
					}
				}
				//chat
				else {
					chat = readChat;
				}

				//chat callback...
				Networking.Instance.RunOnGameThread(() => {
					if(chatCallback != null) {
						chatCallback(port, playerId, playerName, chat);
					}
				});
			}
		}
	}
}
