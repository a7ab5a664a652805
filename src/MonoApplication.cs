/*
 * Keeps one persistent component driving the main-thread loop: CreateMono finds or creates it,
 * Update hands Escape to back-key listeners and measures frame rate, FixedUpdate runs queued work
 * items, and quitting shuts down the local server and game state. The listener lists and work
 * queue are static and created by the first registration or enqueue, so callers can feed them
 * before the component exists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml.XPath;

public class MonoApplication : MonoBehaviour {
	public delegate bool OnBackKey();
	
	public static bool IsApplicationRunning = false;
	
	private static MonoApplication _mono;
	private static Queue _workQueue = null;
	private static List<OnBackKey> _backkeyRegistrantList;
	private static List<VoidDelegate> _confChangedRegistrantList;
	private static ThreadHelper _thread;
	
	private static float _fpsUpdateInterval = 1f;
	public static float currFrameRate = 0f;
	private static float _delta = 0f;
	private static int _frames = 0;
	
	/// <summary>
	/// Returns the cached instance, else one found in the scene, else, only while playing, a new
	/// DontDestroyOnLoad object with this component and a SimpleTouchDetector; otherwise null.
	/// </summary>
	public static MonoApplication CreateMono() {
		if(_mono == null) {
			_mono = FindObjectOfType(typeof(MonoApplication)) as MonoApplication;
			if(_mono == null && Application.isPlaying) {
				var monoGo = new GameObject("_MonoApplication");
				DontDestroyOnLoad(monoGo);
				_mono = monoGo.AddComponent<MonoApplication>();
				SimpleTouchDetector detector = null;
				detector = _mono.gameObject.AddComponent<SimpleTouchDetector>();
				
				// The touch prefab is parented under this object and its particle system handed to
				// the detector.
				if(GameConfigs.GameSetting.EnableTouchEffect) {
					var touch = Instantiate(Resources.Load("Prefabs/TouchEffect")) as GameObject;
					GameUtils.InitTransform(touch.transform, _mono.transform, 0f, 0f);
					if(detector == null) {
						_mono.gameObject.AddComponent<SimpleTouchDetector>();
					}
					detector.touchParticle = touch.particleSystem;
				}
			}
		}
		return _mono;
	}

	void Awake() {
		IsApplicationRunning = true;
		Application.targetFrameRate = 75;
	}
	
	// Update is called once per frame
	void Update () {
		// -1 marks a list never created; walking from the newest registrant back keeps RemoveAt
		// from shifting entries still to visit.
		int listenerCount = _backkeyRegistrantList == null ? -1 : _backkeyRegistrantList.Count;
		if(listenerCount > 0 && Input.GetKeyDown(KeyCode.Escape)) {
			for(int i = listenerCount - 1; i >= 0; --i) {
				OnBackKey callback = _backkeyRegistrantList[i];
				// A null Target, as any static method has, drops the delegate instead of calling
				// it.
				if(callback == null|| callback.Target == null) {
					_backkeyRegistrantList.RemoveAt(i);
				} else {
					// Returning false consumes the key: with A, B, C registered, C runs first, and
					// if it returns false B and A are skipped.
					if(!callback()) { break; }
				}
			}
		}
		
		_delta += RealTime.deltaTime;
		_frames++;
		
		// Frames counted divided by the interval of 1 give the rate, and the overshoot carries
		// over: 61 frames over a total of 1.02 gives 61, keeping 0.02.
		if(_delta >= _fpsUpdateInterval) {
			currFrameRate = _frames / _fpsUpdateInterval;
			_frames = 0;
			_delta -= _fpsUpdateInterval;
		}
	}
	
	void FixedUpdate() {
		if(_workQueue != null) {
			// Drains everything each fixed step, including items enqueued meanwhile, so queued
			// items run on the main thread.
			while(_workQueue.Count > 0) {
				WorkItem workItem = (WorkItem) _workQueue.Dequeue();
				workItem.Run();
			}
		}
	}
	
	void OnApplicationQuit() {
		Log.Error("Application Quit.");
		IsApplicationRunning = false;
		if(LocalGameServer.IsRunning) {
			LocalGameServer.ShutDownServer();
		}
		GameApplication.Clean();
	}
	
	public void OnConfigurationChanged(string data) {
		Log.Error("Unity => OnCOnfigurationChanged() : " + data);
		int callbackCount = _confChangedRegistrantList == null ? 0 : _confChangedRegistrantList.Count;
		if(callbackCount == 0) { return; }
		// One try wraps the loop, so a throwing callback is logged and the older registrants after
		// it are skipped.
		try {
			for(int i = callbackCount - 1; i >= 0; --i) {
				VoidDelegate callback = _confChangedRegistrantList[i];
				if(callback == null || callback.Target == null) {
					_confChangedRegistrantList.RemoveAt(i);
					continue;
				}
				callback();
			}
		} catch(System.Exception e) {
			Log.Exception(e);
		}
	}
	
	public static void RegisterOnConfChangedListener(VoidDelegate callback) {
		if(callback != null) {
			if(_confChangedRegistrantList == null) { _confChangedRegistrantList = new List<VoidDelegate>(); }
			if(!_confChangedRegistrantList.Contains(callback)) { _confChangedRegistrantList.Add(callback); }
		}
	}
	
	public static void UnRegisterOnConfChangedListener(VoidDelegate callback) {
		if(callback == null) { return; }
		if(_confChangedRegistrantList == null) { return; }
		if(_confChangedRegistrantList.Contains(callback)) {
			_confChangedRegistrantList.Remove(callback);
		}
	}
	
	public static void AddRunnable(WorkItem runnable) {
		// Socket and HTTP threads add work while the main thread takes it, so the queue is synchronized.
		if(_workQueue == null) { _workQueue = Queue.Synchronized(new Queue()); }
		_workQueue.Enqueue(runnable);
	}
	
	public static void RunOnMonoThread(WorkRunnable runnable, object[] args = null) {
		AddRunnable(new WorkItem(runnable, args));
	}
	
	public static void RunOnNoneMonoThread(WorkRunnable runnable, object[] args = null) {
		if(_thread == null) {
			_thread = new ThreadHelper();
		}
		_thread.AddWorkItem(new WorkItem(runnable, args));
	}
	
	public static void RegisteOnBackKeyListener(OnBackKey callback) {
		if(callback != null) {
			if(_backkeyRegistrantList == null) { _backkeyRegistrantList = new List<OnBackKey>(); }
			if(!_backkeyRegistrantList.Contains(callback)) { _backkeyRegistrantList.Add(callback); }
		}
	}
	
	public static void UnregisteOnBackKeyListener(OnBackKey callback) {
		if(callback == null) { return; }
		if(_backkeyRegistrantList == null) { return; }
		if(_backkeyRegistrantList.Contains(callback)) {
			_backkeyRegistrantList.Remove(callback);
		}
	}
}
