/// <summary>
/// Task callback that takes its arguments as an object array.
/// </summary>
public delegate void WorkRunnable(object[] args);
