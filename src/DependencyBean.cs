/*
 * Stores settings as a string-to-string dictionary and reads them back typed: SET writes a value's
 * ToString text, and GET parses the stored text into the type of the default it is given.
 */
using UnityEngine;
using System.Collections.Generic;

public class DependencyBean : Dictionary<string, string> {

	public virtual T GET<T> (string key, T defaultValue) {
		if (!this.ContainsKey (key)) {
			return defaultValue;
		}

		// The branch is picked from the default's runtime type, so GET("n", 0) parses "12" as int
		// 12 while GET("n", 0f) gives 12f; types not listed here return the default.
		System.Type srcType = defaultValue.GetType();
		string valStr = this[key];

		if (string.IsNullOrEmpty(valStr)) {
			return defaultValue;
		}

		try {
			if (typeof(float) == srcType) {
				return (T)System.Convert.ChangeType(float.Parse(valStr), srcType);
			} else if (typeof(int) == srcType) {
				return (T)System.Convert.ChangeType(int.Parse(valStr), srcType);
			} else if (typeof(long) == srcType) {
				return (T)System.Convert.ChangeType(long.Parse(valStr), srcType);
			} else if (typeof(bool) == srcType) {
				// "1", "0" and "true"/"false" in any case ("True" is what SET stores) are read as
				// booleans; any other text falls back to the default.
				if (valStr.Equals ("1") || valStr.Equals("true", System.StringComparison.OrdinalIgnoreCase)) {
					return (T)System.Convert.ChangeType (true, srcType);
				} else if (valStr.Equals("0") || valStr.Equals("false", System.StringComparison.OrdinalIgnoreCase)) {
					return (T)System.Convert.ChangeType (false, srcType);
				} else {
					return defaultValue;
				}
			} else if (typeof(string) == srcType) {
				return (T)System.Convert.ChangeType(valStr, srcType);
			} else {
				return defaultValue;
			}
		} catch (System.Exception e) {
			return defaultValue;
		}
	}

	public virtual void SET<T> (string key, T value) {
		if (this.ContainsKey(key)) {
			this[key] = value.ToString ();
		} else {
			Add (key, value.ToString ());
		}
	}
}
