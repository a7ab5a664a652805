/*
 * Shows the player's daily and other tasks, built from a task cache held in static fields and
 * shared by every instance. Opening the frame either builds rows from the cache or asks the chat
 * server for the list and waits up to 10 seconds. The received list goes through ParseTaskList,
 * which rebuilds the cache, fetches progress over HTTP, merges it, counts claimable tasks and
 * calls back the waiting frame's SetupTaskList. Claiming a reward sends a command to the chat
 * server, and OnGetTaskBonus applies the reply to the cache, the row and the hall badge.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TaskFrame : UIFrame {

	public static string TASK_QUERY_URL = GameConfigs.sgHttpServerUrl + "/main/task.php";

	/// <summary>
	/// Set while a request is out, so repeated opens send only one; cleared by a successful HTTP
	/// merge or by the timeout.
	/// </summary>
	private static bool _sIsLoading = false;
	/// <summary>
	/// Forces OnActive to reload even when a cache exists; cleared whenever a list is received.
	/// </summary>
	public static bool ShouldAsyncTask = false;

	private static Dictionary<int, TaskBean> msTaskList;
	/// <summary>
	/// Tasks that are done but not yet claimed, recounted on each parse or refresh and decremented
	/// on each successful claim; drives HasUnAcceptTask and the hall's bonus animation.
	/// </summary>
	private static int canAcceptTaskCount = 0;

	public static bool HasUnAcceptTask
	{
		get{
			return canAcceptTaskCount > 0;
		}
	}

	public WhirlyProgress loading;
	public UIGrid dailyTask;
	public UIGrid sysTask;
	public GameObject noTaskHint;

	private Dictionary<int, TaskItem> mTaskItems;

	/// <summary>
	/// Only one waiting callback is kept; OnDestroy clears it.
	/// </summary>
	private static VoidDelegate _sOnLoaded;

	public override void OnActive ()
	{
		base.OnActive ();

		if (ShouldAsyncTask || msTaskList == null) {
			loading.Show();
			LoadTaskDataAsync(SetupTaskList);
			// The timeout is not cancelled on success, so LoadingTimeOut checks _sIsLoading itself
			// and does nothing once the load has finished.
			Invoke("LoadingTimeOut", 10f);
		} else {
			SetupTaskList();
		}

		// Registration here is paired with the removal in OnDestroy.
		GameApplication.sGameProxy.RegisterGetTaskBonus (0, OnGetTaskBonus);
	}

	static void LoadTaskDataAsync(VoidDelegate loadFinish)
	{
		// The callback is replaced even when a request is already running, so the last frame to
		// ask is the one answered.
		_sOnLoaded = loadFinish;

		if (_sIsLoading)
			return;
		_sIsLoading = true;
		GameApplication.sChatServerNotifier.LoadTaskList ();
	}

	/// <summary>
	/// Clearing the flag lets the next open send a fresh request; confirming the dialog closes the
	/// frame.
	/// </summary>
	void LoadingTimeOut()
	{
		if (_sIsLoading) {
			_sIsLoading = false;
			loading.Dismiss(true);
			AlertDialogBuilder.Builde (GameUtils.GetRootPanel().transform)
				.SetContent(Localization.Get("network_unreachable"))
					.SetNegativeButton (false)
					.SetPositiveButton (true, (GameObject go) => {
						CloseFrame(false);
					}).Show ();
		}
	}

	/// <summary>
	/// Entry point for received task data.
	/// </summary>
	public static void LoadTaskDataAsync(Hashtable hashData)
	{
		ShouldAsyncTask = false;
		ParseTaskList(hashData);
	}

	/// <summary>
	/// Parses the task list.
	/// </summary>
	/// <param name="hashData">Hash data.</param>
	static void ParseTaskList (Hashtable hashData)
	{
		// A negative count leaves both the cached list and the badge count unchanged. Zero tasks
		// go on like any list, so a waiting frame is answered and shows its no-task hint.
		int taskCount = GameUtils.GetJsonIntSafely (hashData, "count", 0);
		if (taskCount < 0)
			return;

		// Restarts at zero because the HTTP merge below counts claimable tasks from scratch.
		canAcceptTaskCount = 0;

		// A present list replaces the cache outright; a repeated tid makes Dictionary.Add throw,
		// ending the parse before the progress query.
		ArrayList taskList = GameUtils.GetJsonValueSafely (hashData, "task") as ArrayList;
		if (taskList != null) {
			if (msTaskList == null)
				msTaskList = new Dictionary<int, TaskBean> ();
			else
				msTaskList.Clear ();
			foreach (object item in taskList) {
				Hashtable task = item as Hashtable;
				TaskBean bean = new TaskBean();
				GameUtils.ExtractJsonToTable(task.toJson(), bean);
				msTaskList.Add (bean.taskId, bean);
			}
		}

		// The progress query is keyed by the cached session; its reply is matched to cached tasks
		// by tid.
		string taskUrl = TaskFrame.TASK_QUERY_URL + "?sk=" + PlayerManager.cachedSession;
		Debug.Log ("TaskUrl==>" + taskUrl);
		GameUtils.ExecQuery (taskUrl, (data) => {
			if (data == null)
				return;
			
			hashData = MiniJSON.jsonDecode(data.ToString()) as Hashtable;
			if(hashData == null)
				return;
			
			// Only ret 0 clears _sIsLoading; a null or undecodable reply or another ret leaves it
			// set, so later load requests are skipped until LoadingTimeOut clears it.
			int nSignal = GameUtils.GetJsonIntSafely (hashData, "ret", 0);
			if (nSignal == 0) {
				taskList = GameUtils.GetJsonValueSafely (hashData, "list") as ArrayList;
				if (taskList != null) {
					foreach (object item in taskList) {
						Hashtable task = item as Hashtable;
						int taskId  = GameUtils.GetJsonIntSafely(task, "tid", 0);
						if (msTaskList.ContainsKey(taskId)) {
							TaskBean bean = msTaskList[taskId];
							if(bean != null)
							{
								// The entry's state value is moved under category before merging,
								// so it sets taskCategory and leaves the bean's own state
								// untouched.
								if(task.ContainsKey("state"))
								{
									task.Add("category",task["state"]);
									task.Remove("state");
								}
								GameUtils.ExtractJsonToTable(task.toJson(), bean);
								msTaskList[taskId] = bean;

								// Example: num 5, total 5, state 1 counts; state 2 does not, since
								// the award is already taken.
								if (bean.IsDone && !bean.HasAcceptedAward)
									canAcceptTaskCount++;
							}
						} else {
							Log.Error("Some task not exit in Task Serve List.");
						}
					}
				}
				_sIsLoading = false;
				// The callback is guarded so a UI error cannot stop the hall badge update below.
				try{
					if(_sOnLoaded != null)
						_sOnLoaded();
				}catch(System.Exception ex){
					Log.Exception(ex);
				}
				if(GameApplication.IsInHall && GameApplication.sHallManager.UIIsReady)
					GameApplication.sHallManager.EnableTaskBonusAvailableAnim(canAcceptTaskCount > 0);
			} else {
				Log.Error("Get Task Lsit from Php error.");
			}
		},BGHttpRequest.RequestType.TEXT, false);
	}

	/// <summary>
	/// Refreshs the task list.
	/// </summary>
	/// <param name="hashData">Hash data.</param>
	static void RefreshTaskList (Hashtable hashData)
	{
		// Merges updates into the existing cache without clearing it and without the HTTP query;
		// unknown tids are logged and skipped. The claimable count is reset first, so a reply
		// without a task list leaves it at zero.
		if (hashData == null)
			return;
		canAcceptTaskCount = 0;

		int taskCount = GameUtils.GetJsonIntSafely (hashData, "count", 0);
		ArrayList taskList = GameUtils.GetJsonValueSafely (hashData, "task") as ArrayList;
		if (taskList != null) {
			if (msTaskList == null) {
				Log.Error("Task is null, maybe you should load task before refresh this.");
				msTaskList = new Dictionary<int, TaskBean> ();
			}
			foreach (object item in taskList) {
				Hashtable task = item as Hashtable;
				int taskId  = GameUtils.GetJsonIntSafely(task, "tid", 0);
				if (msTaskList.ContainsKey(taskId)) {
					TaskBean bean = msTaskList[taskId];
					if(bean != null)
					{
						GameUtils.ExtractJsonToTable(task.toJson(), bean);
						msTaskList[taskId] = bean;

						if (bean.IsDone && !bean.HasAcceptedAward)
							canAcceptTaskCount++;
					}
				} else
					Log.Error("More Task loaded, but not show right now!!!");
			}
			try{
				if(_sOnLoaded != null)
					_sOnLoaded();
			}catch(System.Exception ex){
				Log.Exception(ex);
			}
			if(GameApplication.IsInHall && GameApplication.sHallManager.UIIsReady)
				GameApplication.sHallManager.EnableTaskBonusAvailableAnim(canAcceptTaskCount > 0);
		} else
			Log.Error ("Task List is null.");
	}


	/// <summary>
	/// Builds one item per cached task: type 1 goes under the daily grid, everything else under the
	/// other grid. The items of an earlier call are destroyed first, so a list pushed again replaces them.
	/// </summary>
	private void SetupTaskList()
	{
		Log.Error ("Setup Task List.");
		if (loading.IsShowing ())
			loading.Dismiss (false);
		// An empty cache returns before old rows are destroyed, so any earlier rows stay under the
		// hint.
		if (msTaskList == null || msTaskList.Count <= 0) {
			Log.Error("No Task Data.");
			noTaskHint.SetActive (true);
			return;
		} else
			noTaskHint.SetActive (false);

		GameObject prefab = Res.LoadGameObject(Res.Prefabs.TASK_ITEM, true);
		if (prefab == null)
			return;

		if (mTaskItems == null)
			mTaskItems = new Dictionary<int, TaskItem> ();
		// DestroyImmediate removes old rows at once; a deferred Destroy would leave them in place
		// when the grids below are repositioned.
		foreach (TaskItem old in mTaskItems.Values)
			DestroyImmediate(old.gameObject);
		mTaskItems.Clear();
		foreach (int key in msTaskList.Keys) {
			TaskBean bean = msTaskList[key];

			if(bean == null)
				continue;

			GameObject item = GameObject.Instantiate(prefab) as GameObject;
			if(bean.taskType == 1)
				GameUtils.InitTransform(item.transform, dailyTask.transform);
			else
				GameUtils.InitTransform(item.transform, sysTask.transform);
			TaskItem taskUi = item.GetComponent<TaskItem>();
			taskUi.taskFrame = this;
			// Setting TaskData draws the row straight away.
			taskUi.TaskData = bean;
			if (mTaskItems.ContainsKey(bean.taskId)) {
				mTaskItems[bean.taskId] = taskUi;
			} else {
				mTaskItems.Add(bean.taskId, taskUi);
			}
		}
		dailyTask.Reposition ();
		sysTask.Reposition ();
		// The prefab is handed back to Res once all rows are cloned.
		Res.Dump(Res.Prefabs.TASK_ITEM, prefab);
	}
	public void GoAheadTask(TaskItem task)
	{
		CloseFrame (false);
		// Closes first; category 4 then goes to the room selector's item 1, and every other
		// category to the recommended room, if there is one.
		if (task.TaskData.taskCategory == 4) {
			GameApplication.sHallManager.roomCtrl.roomSelector.OnItemSelect(1);
		} else {
			string rid = GameApplication.sRoomData.GetRecommondRoom();
			if(!string.IsNullOrEmpty(rid))
				GameApplication.sHallManager.PlaceEnterRoom(rid);
		}
	}
	/// <summary>
	/// Accepts the reward.
	/// </summary>
	/// <param name="id">Identifier.</param>
	public void AcceptReward(int id)
	{
		// The spinner is dismissed in OnGetTaskBonus when the reply arrives.
		loading.Show ();
		((SocketGameProxy)GameApplication.sGameProxy).SendCmdToChatServer (CmdType.CMD_TASK_BONUS, id.ToString());
	}

	public void OnGetTaskBonus(int tag, object[] args)
	{
		// Only tag 0 with rel 0 is handled: the cached state is updated and written back to the
		// row so it redraws, then awardType 0 plays the gold animation and any other the star one.
		// The badge count drops by one on each such reply, whether or not the tid is cached.
		if (tag == 0) {
			if (loading.IsShowing ())
				loading.Dismiss (false);
			Hashtable data = args [0] as Hashtable;
			int rel = GameUtils.GetJsonIntSafely(data, "rel", 0);
			if (rel == 0) {
				int taskId = GameUtils.GetJsonIntSafely(data, "tid", 0);
				int nState = GameUtils.GetJsonIntSafely(data, "state", 0);
				if(msTaskList.ContainsKey(taskId)){
					msTaskList[taskId].state = nState;
					mTaskItems[taskId].TaskData = msTaskList[taskId];
					if(msTaskList[taskId].awardType == 0)
						GameApplication.sHallManager.ShowObtainGoldAnim(msTaskList[taskId].award);
					else
						GameApplication.sHallManager.ShowObtainStarAnim(msTaskList[taskId].award);
				}

				PlayerManager.AsyncUserInfoIfNeed (null);

				canAcceptTaskCount--;
				if(GameApplication.IsInHall && GameApplication.sHallManager.UIIsReady)
					GameApplication.sHallManager.EnableTaskBonusAvailableAnim(canAcceptTaskCount > 0);
			}
		}
	}

	public void OnSwitchedTabs(UIScrollView scroller)
	{
		scroller.ResetPosition ();
	}
	void OnDestroy()
	{
		// Clearing the static callback keeps a load that finishes later from building rows on this
		// destroyed frame.
		_sOnLoaded = null;
		GameApplication.sGameProxy.UnRegisterGetTaskBonus(OnGetTaskBonus);
	}

	/// <summary>
	/// Each property reads or writes one JSON key of the underlying table, with the shown default
	/// when the key is absent.
	/// </summary>
	public class TaskBean : DependencyBean
	{

		public int taskId {
			get{ return GET("tid", 1001);}
			set{ SET("tid", value);}
		}

		/// <summary>
		/// [1D, 2W]
		/// </summary>
		/// <value>The type of the task.</value>
		public int taskType {
			get{ return GET("type", 1);}
			set{ SET("type", value);}
		}

		/// <summary>
		/// [1win1,2play,3share,4pay, 5upgrade, 6register]
		/// </summary>
		/// <value>The task category.</value>
		public int taskCategory {
			get{ return GET("category", 0);}
			set{ SET("category", value);}
		}
		
		/// <summary>
		/// [0chip, 1star]
		/// </summary>
		/// <value>The type of the award.</value>
		public int awardType {
			get{ return GET("btype", 0);}
			set{ SET("btype", value);}
		}

		public int award {
			get{ return GET("bvalue", 0);}
			set{ SET("bvalue", value);}
		}

		public string title {
			get{ return GET("title", string.Empty);}
			set{ SET("title", value);}
		}

		public string description {
			get{ return GET("desc", string.Empty);}
			set{ SET("desc", value);}
		}

		/// <summary>
		/// (0 == unachieve(unfinished) 1 == achieve(finished), 2 == received )
		/// </summary>
		/// <value>The state.</value>
		public int state {
			get{ return GET("state", 0);}
			set{ SET("state", value);}
		}


		/// <summary>
		/// [prpgerss task, eg. win 100 game.]
		/// </summary>
		/// <value>The target score.</value>
		public int targetScore {
			get{ return GET("total", 0);}
			set{ SET("total", value);}
		}

		public int curScore {
			get{ return GET("num", 0);}
			set{ SET("num", value);}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is done.
		/// </summary>
		/// <value><c>true</c> if this instance is done; otherwise, <c>false</c>.</value>
		public bool IsDone
		{
			// With no total the target defaults to 0, so a task at num 0 satisfies 0 >= 0 and
			// counts as done.
			get{
				// A task is done if the server says so, or if current progress has reached the
				// target.
				return state >= 1 || curScore >= targetScore;
			}
		}

		/// <summary>
		/// Claimed means state 2; states 0 and 1 both read as not claimed.
		/// </summary>
		public bool HasAcceptedAward
		{
			get{
				return state == 2;
			}
		}
	}
}
