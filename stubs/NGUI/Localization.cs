// A small replacement for NGUI 3's Localization, ByteReader and BetterList, written for this project from
// its callers.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization {
	static Dictionary<string, Dictionary<string, string>> mLanguages = new Dictionary<string, Dictionary<string, string>>();
	static Dictionary<string, string> mDictionary = new Dictionary<string, string>();
	static string mLanguage;

	// Setting it switches to a dictionary given before by Set, or to the text asset Localization/<name>.
	public static string language {
		get { return mLanguage ?? "English"; }
		set {
			Dictionary<string, string> d;
			if (value == null) return;
			if (!mLanguages.TryGetValue(value, out d)) {
				TextAsset asset = Resources.Load("Localization/" + value, typeof(TextAsset)) as TextAsset;
				if (asset == null) return;
				d = new ByteReader(asset).ReadDictionary();
				if (d.Count == 0) return;
			}
			Set(value, d);
		}
	}

	public static void Set(string languageName, Dictionary<string, string> dictionary) {
		mLanguage = languageName;
		mDictionary = dictionary ?? new Dictionary<string, string>();
		mLanguages[languageName] = mDictionary;
	}

	// The text for the key in the current language, or the key itself when there is none.
	public static string Get(string key) {
		string val;
		return key != null && mDictionary.TryGetValue(key, out val) ? val : key;
	}

	public static string Localize(string key) { return Get(key); }
}

// Reads "key = value" lines; blank lines and // comments are skipped, \n in a value is a new line.
public class ByteReader {
	string mText;

	public ByteReader(byte[] bytes) { mText = bytes != null ? Encoding.UTF8.GetString(bytes) : ""; }

	public ByteReader(TextAsset asset) : this(asset != null ? asset.bytes : null) { }

	public Dictionary<string, string> ReadDictionary() {
		Dictionary<string, string> d = new Dictionary<string, string>();
		foreach (string raw in mText.Split('\n')) {
			string line = raw.Trim().TrimStart('\uFEFF');
			if (line.Length == 0 || line.StartsWith("//")) continue;
			int eq = line.IndexOf('=');
			if (eq <= 0) continue;
			d[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
		}
		return d;
	}
}

public class BetterList<T> : List<T> {
	public int size { get { return Count; } }
}
