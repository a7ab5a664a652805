using System;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// A TCP client socket reporting to a BGISocket. connect blocks until the socket is connected or
/// has failed; the received bytes then come on a background thread until the server closes it.
/// A socket closed by disconnect reports nothing more.
/// </summary>
public class BGSocket {
	private BGISocket _listener;
	private TcpClient _client;

	public BGSocket(BGISocket listener) {
		_listener = listener;
	}

	public void connect(string host, int port) {
		TcpClient client = new TcpClient();
		lock(this) {
			if(_client != null) { _client.Close(); }
			_client = client;
		}
		try {
			client.Connect(host, port);
		} catch(Exception e) {
			Log.Error("Socket connect to " + host + ":" + port + " failed: " + e.Message);
			if(Release(client)) { _listener.socketConnectFail(); }
			return;
		}
		// A disconnect during the connect has already let this socket go.
		if(_client != client) {
			client.Close();
			return;
		}
		_listener.socketConnected();

		Thread reader = new Thread(() => Receive(client));
		reader.IsBackground = true;
		reader.Start();
	}

	public void disconnect() {
		lock(this) {
			if(_client != null) { _client.Close(); }
			_client = null;
		}
	}

	public void send(byte[] data) {
		TcpClient client = _client;
		if(client == null) { return; }
		try {
			lock(client) {
				client.GetStream().Write(data, 0, data.Length);
			}
		} catch(Exception e) {
			Log.Error("Socket send failed: " + e.Message);
		}
	}

	private void Receive(TcpClient client) {
		byte[] buffer = new byte[4096];
		try {
			NetworkStream stream = client.GetStream();
			int read;
			while((read = stream.Read(buffer, 0, buffer.Length)) > 0) {
				byte[] data = new byte[read];
				Array.Copy(buffer, data, read);
				_listener.receiveData(data);
			}
		} catch(Exception e) {
			Log.Debug("Socket closed: " + e.Message);
		}
		if(Release(client)) { _listener.scoketDiconnected(); }
	}

	// Lets the socket go if it is still the current one.
	private bool Release(TcpClient client) {
		lock(this) {
			if(_client != client) { return false; }
			_client.Close();
			_client = null;
			return true;
		}
	}
}
