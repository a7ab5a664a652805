// A small replacement for MiniJSON and MiniJsonExtensions, written for this project; it hands the parsing
// and writing to the Newtonsoft.Json package. Objects decode to Hashtable, arrays to ArrayList, numbers to
// double, as MiniJSON gives them; bad JSON decodes to null.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class MiniJSON {
	static readonly JsonSerializerSettings Settings = new JsonSerializerSettings {
		StringEscapeHandling = StringEscapeHandling.EscapeNonAscii,
		Converters = { new NumberConverter() },
	};

	public static object jsonDecode(string json) {
		if (string.IsNullOrEmpty(json)) return null;
		try {
			using (JsonTextReader r = new JsonTextReader(new StringReader(json))) {
				r.DateParseHandling = DateParseHandling.None;
				return ToPlain(JToken.ReadFrom(r));
			}
		} catch (Exception) {
			return null;
		}
	}

	static object ToPlain(JToken t) {
		switch (t.Type) {
			case JTokenType.Object:
				Hashtable h = new Hashtable();
				foreach (JProperty p in ((JObject)t).Properties()) h[p.Name] = ToPlain(p.Value);
				return h;
			case JTokenType.Array:
				ArrayList a = new ArrayList();
				foreach (JToken e in (JArray)t) a.Add(ToPlain(e));
				return a;
			case JTokenType.Integer:
			case JTokenType.Float:
				return (double)t;
			case JTokenType.Boolean:
				return (bool)t;
			case JTokenType.Null:
			case JTokenType.Undefined:
				return null;
			default:
				return ((JValue)t).Value.ToString();
		}
	}

	public static string jsonEncode(object json) {
		return JsonConvert.SerializeObject(json, Settings);
	}

	// Writes whole doubles without a fraction ("3", not "3.0"), as MiniJSON does.
	class NumberConverter : JsonConverter {
		public override bool CanConvert(Type t) { return t == typeof(double) || t == typeof(float); }

		public override void WriteJson(JsonWriter w, object v, JsonSerializer s) {
			w.WriteRawValue(Convert.ToDouble(v).ToString("R", CultureInfo.InvariantCulture));
		}

		public override object ReadJson(JsonReader r, Type t, object v, JsonSerializer s) { throw new NotSupportedException(); }
	}
}

public static class MiniJsonExtensions {
	public static string toJson(this Hashtable obj) { return MiniJSON.jsonEncode(obj); }
}
