/*
 * Ranks room host addresses by measured latency. StartMonitor finds or creates one persistent
 * monitor, gives it the list and starts a round. Each PingSender first runs a socket connection
 * test off the main thread, and only after a successful test sends a ping to the resolved IP.
 * Update drives every sender each frame. Each report lowers a shared pending count; the last one
 * sorts the list, deactivates the monitor and starts the next round 10 seconds later. sCachedPing
 * lets senders whose hosts resolve to the same IP share one ping per round.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;

public class PingMonitor : MonoBehaviour
{
	private const int PING_TIME_OUT = 30;
	private const int CONNECT_TIME_OUT = 30;
	private const int PING_TIME_INTEVER = 60;

	private static PingMonitor _monitor;

	private List<RoomData.RoomHostAddr> addrs;
	private PingSender[] pingSenders;

	/// <summary>
	/// Raised once per sender at the start of each round and lowered once per report in OnComplete.
	/// </summary>
	private int _pendingPingCount = 0;

	/// <summary>
	/// A one-shot test that goes from IDEL to PROCESSING to FINISHED. The socket callbacks may
	/// arrive off the main thread, so each check and update of the state is done under the lock;
	/// only the first of timeout, success or failure sets isSuccess.
	/// </summary>
	private class ConnectionTest : BGISocket
	{
		public enum State { IDEL, PROCESSING, FINISHED };
		private BGSocket _clientSocket;
		public State state = State.IDEL;
		public bool isSuccess = false;
		private float _timeout = 0.0f;

		public void Connect(string addr, int port, int timeout) {
			if (string.IsNullOrEmpty(addr)) return;

			_timeout = timeout;
			state = State.PROCESSING;
			if (_clientSocket == null) _clientSocket = new BGSocket(this);
			MonoApplication.RunOnNoneMonoThread(new WorkRunnable((object[] obj) => 
				{ _clientSocket.connect(addr, port); }), null);
		}

		/// <summary>
		/// Counts down real time each frame and times out after CONNECT_TIME_OUT seconds if no
		/// callback has finished the test.
		/// </summary>
		public void OnUpdate() {
			_timeout -= RealTime.deltaTime;
			if (_timeout <= 0.0f) {
				socketConnectTimeOut();
			}
		}

		private void socketConnectTimeOut() {
			lock (this) {
				if (state != State.FINISHED) {
					state = State.FINISHED;
					isSuccess = false;
					_clientSocket.disconnect();
				}
			}
		}

		public void socketConnected() {
			lock (this) {
				if (state == State.FINISHED) return;
			
				state = State.FINISHED;
				isSuccess = true;
				_clientSocket.disconnect();
			}
		}

		public void socketConnectFail() {
			lock (this) {
				if (state == State.FINISHED) return;

				state = State.FINISHED;
				isSuccess = false;
			}
		}

		public void receiveData(byte[] receiveData) {

		}
		
		public void scoketDiconnected() {

		}
	}

	public class PingSender 
	{
		public delegate void OnComplete(float[] result);

		private Ping _pendingPing;
		private RoomData.RoomHostAddr _hostAddr;
		private string _rawIPAddr;
		private bool _isActive;
        private float _timeOut;
        public OnComplete onComplete;

		private ConnectionTest _connectionTest = new ConnectionTest();

		public PingSender(RoomData.RoomHostAddr addr, float timeOut) {
			_hostAddr = addr;
			// Hosts already marked dumped, or whose DNS lookup fails, skip the ping step and are
			// never pinged; they report a failed ping.
			_isActive = !_hostAddr.isDumped;
            _timeOut = timeOut;

			try
			{
				// The first resolved address is used; it also serves as the sCachedPing key.
				_rawIPAddr = Dns.GetHostAddresses(_hostAddr.addr)[0].ToString();
				if (string.IsNullOrEmpty(_rawIPAddr)) throw new System.Exception ("Can not Get Host Address!");
			} 
			catch (System.Exception e)
			{
				Log.Error(e.StackTrace);
				_hostAddr.state = RoomData.RoomHostAddr.HostState.DUMPED;
				_isActive = false;
			}
		}

		#region ping bottleneck for avoid repeat ping

		// this only work when we ping the list more than once
		public static Dictionary<string, PingSender> sCachedPing = new Dictionary<string, PingSender>();
		/// <summary>
		/// Works in two phases. The first call starts the connection test. Once the test succeeds,
		/// OnUpdate calls this again, which resets the test to IDEL and sends the ping.
		/// </summary>
		public void SendPingAsync() 
        {
            if (_connectionTest.state != ConnectionTest.State.FINISHED)
            {
                _connectionTest.Connect(_hostAddr.addr, _hostAddr.port, CONNECT_TIME_OUT);
            }
            else
            {
                _connectionTest.state = ConnectionTest.State.IDEL;
                if (_isActive)
                {
                    // Another sender already pinged this IP this round. If its ping is still
                    // running, this sender joins its completion and leaves after its own report.
                    // If not, the stored ping is reused, with success 0 when the stored ping is
                    // infinite.
                    if (sCachedPing.ContainsKey(_rawIPAddr))
                    {
                        PingSender cachedSender = sCachedPing[_rawIPAddr];
                        if (cachedSender._pendingPing != null)
                        {
                            cachedSender.onComplete += OnPingComplete;
                            onComplete += (float[] result) => { cachedSender.onComplete -= OnPingComplete; };
                        }
                        else
                            OnPingComplete(new float[] { cachedSender._hostAddr.ping ==
                                float.PositiveInfinity ? 0.0f : 1.0f, cachedSender._hostAddr.ping });
                        return;
                    }
                    _pendingPing = new Ping(_rawIPAddr);
                    // Each ping has its own time-out.
                    _timeOut = PING_TIME_OUT;
                    sCachedPing.Add(_rawIPAddr, this);
                }
                else OnPingComplete(new float[] { 0.0f, float.PositiveInfinity });
            }
		}

		#endregion
        	
		public void OnUpdate() {
			if (_connectionTest.state == ConnectionTest.State.PROCESSING)
			{
				_connectionTest.OnUpdate();
				return;
			} 
			else if (_connectionTest.state == ConnectionTest.State.FINISHED)
			{
				// A failed test reports once; the next round tests the connection again.
				if (!_connectionTest.isSuccess) {
					_connectionTest.state = ConnectionTest.State.IDEL;
					OnPingComplete(new float[] { 0.0f, float.PositiveInfinity });
				}
				else SendPingAsync();
				return;
			}

			if (_pendingPing == null) return;
			
			if (_pendingPing.isDone)
			{
                // Reports completion once the ping is done. The ping is then cleared, and the
                // time-out below does not fire as well.
                OnPingComplete(new float[] { 1.0f, _pendingPing.time });
                return;
			}
            // The time-out counts down only while a ping is running.
            _timeOut -= RealTime.deltaTime;
			if (_timeOut <= 0.0f)
				OnPingComplete(new float[] { 0.0f, float.PositiveInfinity });

		}
		
		/// <summary>
		/// result[0] is 1 for success and result[1] is the time. A failure sets the ping to
		/// infinity and counts one more disconnect. onComplete runs before the ping object is
		/// destroyed.
		/// </summary>
		private void OnPingComplete(float[] result) 
		{
			if (result == null) return;
			
			bool isSuccess = result[0] == 1.0f;

			if (isSuccess)
			{
				_hostAddr.ping = result[1];
			}
			else
			{
				Log.Error("Error when ping to: " + _hostAddr.addr);
				_hostAddr.ping = float.PositiveInfinity;
				_hostAddr.disconnectTimes += 1;
			}
			if (_hostAddr.isDumped) 
			{
				_isActive = false;
			}
			
			if (onComplete != null)
				onComplete(result);
			
			if (_pendingPing != null) 
			{
				_pendingPing.DestroyPing();
				_pendingPing = null;	
			}
		}
	}
	
	/// <summary>
	/// Senders are built on the first call and reused after that. The shared cache is cleared each
	/// round, so every IP is pinged again once per round.
	/// </summary>
	public void StartPing() {
		if (addrs == null || addrs.Count <= 0) 
        {
			Log.Error ("No available Addr to ping.");
            Clean();
			return;
		} 

		if (pingSenders == null)
        {
			pingSenders = new PingSender[addrs.Count];
			for (int i = 0; i < addrs.Count; i++)
            {
				pingSenders[i] = new PingSender(addrs[i],PING_TIME_OUT);
                pingSenders[i].onComplete = OnComplete;
			}
		}
		PingSender.sCachedPing.Clear();
		StartPingRepeat ();
	}

	public void StartPingRepeat() {
		foreach (PingSender sender in pingSenders) {
			// The count rises before the send, so it already includes this sender when its report
			// reaches OnComplete.
			_pendingPingCount++;
			sender.SendPingAsync();
		}
	}

	void Update()
	{
		if (pingSenders != null) 
		{
			foreach (PingSender sender in pingSenders) 
			{
				if (sender == null) continue;
				sender.OnUpdate();
			}
		}
	}

    public static PingMonitor StartMonitor(List<RoomData.RoomHostAddr> addrs)
    {
        if (_monitor == null)
        {
            _monitor = FindObjectOfType<PingMonitor>();
            if (_monitor == null && Application.isPlaying)
            {
                GameObject go = new GameObject("PingMonitor");
                DontDestroyOnLoad(go);
                _monitor = go.AddComponent<PingMonitor>();
            }
        }
        _monitor.addrs = addrs;
        _monitor.StartPing();

        return _monitor;
    }

	/// <summary>
	/// Only the last report of a round continues. It sorts on the main thread, then deactivates the
	/// monitor so Update stops, and reactivates it 10 seconds later to start the next round.
	/// </summary>
	private void OnComplete(float[] result) 
	{
		lock(this) 
		{
			_pendingPingCount--;
			if (_pendingPingCount > 0) return;

			MonoApplication.RunOnMonoThread (new WorkRunnable((object[] obj) => { 
				addrs.Sort(Compare);
			}), null);

			_monitor.gameObject.active = false;
			FrameDelayCall.AddTime (() => {
				_monitor.gameObject.active = true;
				StartPing();
			}, 10f);
		}
	}
	
	/// <summary>
	/// Lower ping sorts first; for example, 50 comes before infinity. On equal pings the higher
	/// state value sorts first.
	/// </summary>
	private int Compare(RoomData.RoomHostAddr addr1, RoomData.RoomHostAddr addr2) {
		if (addr1.ping > addr2.ping) return 1;
		else if (addr1.ping < addr2.ping) return -1;

		if(addr1.state < addr2.state) return 1;
		else if(addr1.state > addr2.state) return -1;

		return 0;
	}

	/// <summary>
	/// After a sort this is the address with the lowest ping.
	/// </summary>
	public RoomData.RoomHostAddr GetBetterAddr() {
		return addrs[0];
	}

    /// <summary>
    /// The static reference is cleared, so the next StartMonitor finds or creates a monitor again.
    /// </summary>
    public void Clean()
    {
        Destroy(gameObject);
        _monitor = null;
    }
}
