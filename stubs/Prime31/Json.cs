// Stand-in for Prime31's Prime31.Json (JSON encode/decode), handing on to Newtonsoft.Json.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Prime31
{
	public static class Json
	{
		/// <summary>Objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;, the rest plain values.</summary>
		public static object decode(string json)
		{
			return _plain(JToken.Parse(json));
		}

		public static T decode<T>(string json)
		{
			return JsonConvert.DeserializeObject<T>(json);
		}

		public static string encode(object obj)
		{
			return JsonConvert.SerializeObject(obj);
		}

		static object _plain(JToken token)
		{
			if (token is JObject obj)
			{
				var dict = new Dictionary<string, object>();
				foreach (JProperty property in obj.Properties())
				{
					dict[property.Name] = _plain(property.Value);
				}
				return dict;
			}
			if (token is JArray array)
			{
				var list = new List<object>();
				foreach (JToken item in array)
				{
					list.Add(_plain(item));
				}
				return list;
			}
			return ((JValue)token).Value;
		}
	}
}
