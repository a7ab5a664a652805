/*
 * One background thread that runs queued WorkItems in order, suspending itself when the queue is
 * empty; AddWorkItem starts it on first use and resumes it after a sleep, and Stop aborts it at
 * once or lets it finish the queue first.
 */
using System;
using System.Threading;
using System.Collections;

public class ThreadHelper {
	private Thread _thread;
	private Queue _workQueue;
	
	private bool _canStopAfterFinishQueue = false;
	// Set under the queue's lock when the worker finds the queue empty; the next AddWorkItem clears it and resumes the worker.
	private bool _sleeping = false;
	
	public ThreadHelper() {
		_thread = new Thread(Run);
		_workQueue = Queue.Synchronized(new Queue());
	}
	
	private void Run() {
		while(true) {
			if(_workQueue.Count == 0) {
				if(!_canStopAfterFinishQueue) {
					bool sleep;
					// Deciding to sleep under the same lock AddWorkItem enqueues under means an
					// item added in between is either seen here or finds _sleeping set and resumes
					// the thread.
					lock(_workQueue.SyncRoot) { sleep = _sleeping = _workQueue.Count == 0; }
					if(sleep) { _thread.Suspend(); }
				} else {
					_thread.Abort();
					return;
				}
			}
			
			if(_workQueue.Count > 0) {
				WorkItem workItem = (WorkItem) _workQueue.Dequeue();
				workItem.Run();
			}
		}
	}

	public void Start() {
		_thread.Start();
	}
	
	public void Stop(bool forceStopImmdiately = false) {
		if(forceStopImmdiately) {
			_thread.Abort();
		} else {
			if(_workQueue.Count <= 0) {
				_thread.Abort();
			} else {
				_canStopAfterFinishQueue = true;
			}
		}
	}
	
	public void AddWorkItem(WorkItem workItem) {
		// A stopped or stopping thread refuses new work and only logs.
		if((_thread.ThreadState & (ThreadState.Stopped | ThreadState.StopRequested | ThreadState.AbortRequested)) != 0) {
			Log.Error("Thread should be Stoped, You can not add more WorkItem");
			return;
		}
		bool wake;
		lock(_workQueue.SyncRoot) {
			_workQueue.Enqueue(workItem);
			wake = _sleeping;
			_sleeping = false;
		}
		if(_thread.ThreadState == ThreadState.Unstarted) {
			_thread.Start();
		} else if(wake) {
			// The worker may not have reached Suspend yet.
			while((_thread.ThreadState & ThreadState.Suspended) == 0) { Thread.Sleep(0); }
			_thread.Resume();
		}
	}
}
