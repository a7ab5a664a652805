using System.Collections;

public static class HashtableExtensions {
	/// <summary>
	/// Copies every entry of other into the table; an existing key takes the new value.
	/// </summary>
	public static void AppendRange(this Hashtable table, Hashtable other) {
		foreach(DictionaryEntry entry in other) {
			table[entry.Key] = entry.Value;
		}
	}
}
