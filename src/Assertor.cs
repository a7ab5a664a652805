namespace Utils {
	/// <summary>
	/// Logs a failed assertion with the place it was made; the caller goes on.
	/// </summary>
	public class Assertor {
		public static void Assert(bool condition) {
			if(!condition) {
				Log.Error("Assertion failed\n" + new System.Diagnostics.StackTrace(1, true));
			}
		}

		public static void Assert(object owner, bool condition) {
			if(!condition) {
				Log.Error("Assertion failed in " + owner + "\n" + new System.Diagnostics.StackTrace(1, true));
			}
		}
	}
}

public class Assertor : Utils.Assertor {}
