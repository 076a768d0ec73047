// Stand-in for the Player.IO client (PlayerIOClient), which can't be had here. Sign-in accepts any
// user; a room is a TCP connection to the development server, one tab-separated line a message, its
// type then its values. Every callback and event is posted to the SynchronizationContext current at
// Connect, so the game sees them on its main thread.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace PlayerIOClient
{
	public delegate void Callback<T>(T value);

	public delegate void MessageReceivedEventHandler(object sender, Message e);

	public delegate void DisconnectEventHandler(object sender, string message);

	public class PlayerIOError(string message) : Exception(message);

	public record ServerEndpoint(string Address, int Port);

	public static class PlayerIO
	{
		public static void Connect(string gameId, string connectionId, string userId, string auth, string[] playerInsightSegments, string[] serverEndpoints, Callback<Client> successCallback, Callback<PlayerIOError> errorCallback)
		{
			SynchronizationContext context = SynchronizationContext.Current;
			context.Post(state => successCallback(new Client(new Multiplayer(userId, context))), null);
		}
	}

	public class Client(Multiplayer multiplayer)
	{
		public Multiplayer Multiplayer => multiplayer;

		public void Logout()
		{
		}
	}

	public class Multiplayer(string userId, SynchronizationContext context)
	{
		public ServerEndpoint DevelopmentServer { get; set; }

		// Joins on another thread; the first line names the room, its type and the user.
		public void CreateJoinRoom(string roomId, string roomType, bool visible, Dictionary<string, string> roomData, Dictionary<string, string> joinData, Callback<Connection> successCallback, Callback<PlayerIOError> errorCallback)
		{
			ServerEndpoint server = DevelopmentServer;
			Task.Run(() =>
			{
				Connection connection;
				try
				{
					if (server == null)
					{
						throw new PlayerIOError("No development server is set");
					}
					connection = new Connection(new TcpClient(server.Address, server.Port), context);
					connection.Send("CreateJoinRoom", roomId, roomType, userId);
				}
				catch (Exception e)
				{
					context.Post(state => errorCallback(new PlayerIOError(e.Message)), null);
					return;
				}
				context.Post(state => successCallback(connection), null);
				connection.Read();
			});
		}
	}

	public class Connection(TcpClient tcpClient, SynchronizationContext context)
	{
		private readonly StreamWriter writer = new StreamWriter(tcpClient.GetStream()) { AutoFlush = true };
		private bool disconnected;

		public event MessageReceivedEventHandler OnMessage;

		// Raised when the server closes the connection, never after the client's own Disconnect.
		public event DisconnectEventHandler OnDisconnect;

		public void Send(string type, params object[] values)
		{
			writer.WriteLine(string.Join("\t", values.Select(value => Convert.ToString(value, CultureInfo.InvariantCulture)).Prepend(type)));
		}

		public void Disconnect()
		{
			disconnected = true;
			tcpClient.Close();
		}

		internal void Read()
		{
			try
			{
				StreamReader reader = new StreamReader(tcpClient.GetStream());
				for (string line; (line = reader.ReadLine()) != null;)
				{
					Message message = new Message(line.Split('\t'));
					context.Post(state => OnMessage?.Invoke(this, message), null);
				}
			}
			catch (Exception)
			{
				// Closed by Disconnect.
			}
			context.Post(state =>
			{
				if (!disconnected)
				{
					OnDisconnect?.Invoke(this, "The server closed the connection");
				}
			}, null);
		}
	}

	// Values are numbered from 0, after the type.
	public class Message(string[] parts)
	{
		public string Type => parts[0];

		public string GetString(uint index) => parts[index + 1];
		public int GetInt(uint index) => int.Parse(parts[index + 1], CultureInfo.InvariantCulture);
		public float GetFloat(uint index) => float.Parse(parts[index + 1], CultureInfo.InvariantCulture);
		public bool GetBoolean(uint index) => bool.Parse(parts[index + 1]);
	}
}
