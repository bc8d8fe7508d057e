// Stand-in for Boomlagoon.JSON (JSONObject); src/ only names the namespace, so this holds a parse and read-back on Newtonsoft.Json.
using Newtonsoft.Json.Linq;

namespace Boomlagoon.JSON
{
	public class JSONObject
	{
		private readonly JObject m_Object;

		private JSONObject(JObject obj)
		{
			m_Object = obj;
		}

		public static JSONObject Parse(string json)
		{
			try
			{
				return new JSONObject(JObject.Parse(json));
			}
			catch (Newtonsoft.Json.JsonException)
			{
				return null;
			}
		}

		public bool ContainsKey(string key)
		{
			return m_Object.ContainsKey(key);
		}

		public string GetString(string key)
		{
			return (string)m_Object[key];
		}

		public double GetNumber(string key)
		{
			return (double)m_Object[key];
		}

		public bool GetBoolean(string key)
		{
			return (bool)m_Object[key];
		}

		public override string ToString()
		{
			return m_Object.ToString(Newtonsoft.Json.Formatting.None);
		}
	}
}
