using System;
using System.Collections;
using System.Net;
using System.Text;

public class StringTools {
	/// <summary>
	/// The login query string: each value is turned into Base64 and reversed (反Base64String),
	/// then URL-escaped, e.g. name=guest gives "name=%3DQ3clV3Z".
	/// </summary>
	public static string EncryptLoginVars(Hashtable vars) {
		StringBuilder query = new StringBuilder();
		foreach (DictionaryEntry entry in vars) {
			char[] coded = Convert.ToBase64String(Encoding.UTF8.GetBytes(entry.Value + "")).ToCharArray();
			Array.Reverse(coded);
			if (query.Length > 0) {
				query.Append('&');
			}
			query.Append(entry.Key).Append('=').Append(Uri.EscapeDataString(new string(coded)));
		}
		return query.ToString();
	}

	/// <summary>
	/// Decodes %XX escapes and '+' as a space.
	/// </summary>
	public static string urlDecode(string text) {
		return WebUtility.UrlDecode(text);
	}
}
