using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace NamedPipes {
	/// <summary>
	/// An in-process pipe under a name: the server end is created with the name, a ClientPipe connects
	/// to it by that name, and each Write arrives whole as one Read at the other end.
	/// </summary>
	public class FakePipe {
		private static Dictionary<string, FakePipe> sPipes = new Dictionary<string, FakePipe>();

		private string _name;
		private BlockingCollection<byte[]> _toServer = new BlockingCollection<byte[]>();
		private BlockingCollection<byte[]> _toClient = new BlockingCollection<byte[]>();

		public FakePipe(string pipeName) {
			_name = pipeName;
			lock(sPipes) { sPipes[pipeName] = this; }
		}

		/// <summary>
		/// The next message from the client; null once the pipe is closed.
		/// </summary>
		public byte[] Read() {
			byte[] data;
			return _toServer.TryTake(out data, Timeout.Infinite) ? data : null;
		}

		public void Write(byte[] data) {
			_toClient.Add(data);
		}

		public void Close() {
			lock(sPipes) { sPipes.Remove(_name); }
			_toServer.CompleteAdding();
		}

		public class ClientPipe {
			private string _pipeName;
			private FakePipe _server;

			public ClientPipe(string pipeName) {
				_pipeName = pipeName;
			}

			public bool Connect() {
				lock(sPipes) { sPipes.TryGetValue(_pipeName, out _server); }
				return _server != null;
			}

			/// <summary>
			/// Blocks until the server writes.
			/// </summary>
			public byte[] Read() {
				return _server._toClient.Take();
			}

			public void Write(byte[] data) {
				if(_server != null && !_server._toServer.IsAddingCompleted) {
					_server._toServer.Add(data);
				}
			}

			public void Close() {
				_server = null;
			}
		}
	}
}
