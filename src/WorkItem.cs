/// <summary>
/// A WorkRunnable with the arguments it is run with.
/// </summary>
public class WorkItem {
	private WorkRunnable _runnable;
	private object[] _args;

	public WorkItem(WorkRunnable runnable, object[] args) {
		_runnable = runnable;
		_args = args;
	}

	public void Run() {
		_runnable(_args);
	}
}
