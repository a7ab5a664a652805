using System.Collections;

public class DataUtil {
	/// <summary>
	/// Builds a table from alternating keys and values: Hash("a", 1, "b", 2).
	/// </summary>
	public static Hashtable Hash(params object[] keyValues) {
		Hashtable table = new Hashtable();
		for (int i = 0; i + 1 < keyValues.Length; i += 2) {
			table[keyValues[i]] = keyValues[i + 1];
		}
		return table;
	}
}
