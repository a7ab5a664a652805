using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Turns a server message (event id and a JSON array of arguments) into the event's arguments and
/// runs the runnables registered for the event on the main thread, in the order they registered.
/// </summary>
public class SocketDataHandler {
	private Dictionary<int, List<WorkRunnable>> _registrants = new Dictionary<int, List<WorkRunnable>>();

	public void RegisterServerEvent(int eventId, WorkRunnable runnable) {
		if(!_registrants.ContainsKey(eventId)) {
			_registrants.Add(eventId, new List<WorkRunnable>());
		}
		_registrants[eventId].Add(runnable);
	}

	public void UnRegisterServerEvent(int eventId, WorkRunnable runnable) {
		if(_registrants.ContainsKey(eventId)) {
			_registrants[eventId].Remove(runnable);
		}
	}

	/// <summary>
	/// Called on the receiving thread.
	/// </summary>
	public void HandleData(int msgHeader, string content) {
		ArrayList list = MiniJSON.jsonDecode(content) as ArrayList;
		if(list == null) {
			Log.Error("Can not parse server message " + msgHeader + ": " + content);
			return;
		}
		object[] args = list.ToArray();

		// Some listeners take typed arguments rather than the JSON shapes.
		if(msgHeader == 12314 && args.Length > 4) {
			// 发牌: uid => 玩家状态
			Dictionary<string, int> states = new Dictionary<string, int>();
			foreach(DictionaryEntry entry in (Hashtable)args[4]) {
				states.Add(entry.Key.ToString(), int.Parse(entry.Value.ToString()));
			}
			args[4] = states;
		} else if(msgHeader == 12403) {
			// 底注: uid => 下注
			Dictionary<string, long> antes = new Dictionary<string, long>();
			foreach(DictionaryEntry entry in (Hashtable)args[0]) {
				antes.Add(entry.Key.ToString(), long.Parse(entry.Value.ToString()));
			}
			args[0] = antes;
		} else if(msgHeader == 13572) {
			args[0] = int.Parse(args[0].ToString());
		}

		MonoApplication.RunOnMonoThread(Dispatch, new object[] { msgHeader, args });
	}

	private void Dispatch(object[] msg) {
		List<WorkRunnable> runnables;
		if(!_registrants.TryGetValue((int)msg[0], out runnables)) {
			return;
		}
		foreach(WorkRunnable runnable in runnables.ToArray()) {
			// A listener may unregister the others, e.g. when it leaves the table.
			if(runnables.Contains(runnable)) {
				runnable((object[])msg[1]);
			}
		}
	}
}
