// Stands in for the game's socket server: one TcpListener on the room server address that the game
// info names (settings game_port), serving the chat channel and the table game. It speaks the
// client's wire format (SocketChannel): up, UTF-8 text ended by '\0', the 4-digit command id then
// the content; down, the 9-digit event id then the event's arguments as a JSON array, ended by '\0'.
// Commands are handled one at a time under the player's lock, the web server's state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
	public class SocketServer
	{
		public readonly WebServer Web;
		readonly TcpListener _listener;
		// Command id -> handler of the content a client sent.
		readonly Dictionary<int, Action<Client, string>> _commands = new Dictionary<int, Action<Client, string>>();

		public readonly List<Client> Clients = new List<Client>();
		// Who sits in which room ({rtype, uid}): the players of data/online.json and whom the table seats.
		public readonly JArray Online;

		public SocketServer(WebServer web, Settings settings)
		{
			Web = web;
			Online = (JArray)web.Data("online.json");
			_listener = new TcpListener(Dns.GetHostAddresses(new Uri(settings.HttpServer).Host)[0], int.Parse(settings["game_port"]));
			Chat.Serve(this);
			Table.Serve(this);
		}

		public void On(int command, Action<Client, string> handler)
		{
			_commands[command] = handler;
		}

		public void Start()
		{
			_listener.Start();
			Thread thread = new Thread(Listen);
			thread.IsBackground = true;
			thread.Start();
		}

		public void Stop()
		{
			_listener.Stop();
			lock (Web.Player) {
				foreach (Client client in Clients.ToArray()) {
					client.Tcp.Close();
				}
			}
		}

		// Sends an event to every client that logged in to the chat.
		public void Broadcast(int eventId, params object[] args)
		{
			foreach (Client client in Clients) {
				if (client.InChat) {
					client.Send(eventId, args);
				}
			}
		}

		void Listen()
		{
			while (true) {
				TcpClient tcp;
				try {
					tcp = _listener.AcceptTcpClient();
				} catch (Exception) {
					return;
				}
				Client client = new Client(tcp);
				lock (Web.Player) {
					Clients.Add(client);
				}
				Thread thread = new Thread(() => Serve(client));
				thread.IsBackground = true;
				thread.Start();
			}
		}

		void Serve(Client client)
		{
			MemoryStream pending = new MemoryStream();
			byte[] buffer = new byte[4096];
			int read;
			try {
				while ((read = client.Tcp.GetStream().Read(buffer, 0, buffer.Length)) > 0) {
					for (int i = 0; i < read; i++) {
						if (buffer[i] != 0) {
							pending.WriteByte(buffer[i]);
							continue;
						}
						string message = Encoding.UTF8.GetString(pending.GetBuffer(), 0, (int)pending.Length);
						pending.SetLength(0);
						Handle(client, message);
					}
				}
			} catch (Exception e) {
				Console.WriteLine("socket: " + e.Message);
			}
			lock (Web.Player) {
				Clients.Remove(client);
				if (client.Left != null) {
					client.Left();
				}
			}
			client.Tcp.Close();
		}

		void Handle(Client client, string message)
		{
			int command;
			Action<Client, string> handler;
			if (message.Length < 4 || !int.TryParse(message.Substring(0, 4), out command)) {
				Console.WriteLine("socket: bad command " + message);
				return;
			}
			Console.WriteLine("socket: " + message);
			lock (Web.Player) {
				if (_commands.TryGetValue(command, out handler)) {
					handler(client, message.Substring(4));
				}
			}
		}

		public class Client
		{
			public readonly TcpClient Tcp;
			// Set by the chat login.
			public bool InChat;
			// Run when the connection ends, under the player's lock.
			public Action Left;

			public Client(TcpClient tcp)
			{
				Tcp = tcp;
			}

			public void Send(int eventId, params object[] args)
			{
				byte[] data = Encoding.UTF8.GetBytes(eventId.ToString("D9") + JsonConvert.SerializeObject(args) + "\0");
				try {
					Tcp.GetStream().Write(data, 0, data.Length);
				} catch (Exception) {
				}
			}
		}
	}
}
