// Stand-in for com.force.json.JSONObject, the JSON object library Paint was built against: only
// the members Paint calls, on Newtonsoft.Json.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.force.json
{
    public class JSONObject
    {
        private readonly JObject obj;

        public JSONObject()
        {
            obj = new JObject();
        }

        public JSONObject(string json)
        {
            obj = JObject.Parse(json);
        }

        private JSONObject(JObject o)
        {
            obj = o;
        }

        /// <summary>
        /// A nested object comes back as a JSONObject, any other value as its plain value.
        /// A missing key throws, as the library does.
        /// </summary>
        public object get(string key)
        {
            JToken token = obj[key];
            if (token == null)
                throw new KeyNotFoundException("JSONObject[\"" + key + "\"] not found.");
            if (token is JObject)
                return new JSONObject((JObject)token);
            return token is JValue ? ((JValue)token).Value : token;
        }

        public string getString(string key)
        {
            object value = get(key);
            return value == null ? null : value.ToString();
        }

        public JSONObject put(string key, object value)
        {
            obj[key] = value is JSONObject ? ((JSONObject)value).obj : JToken.FromObject(value);
            return this;
        }

        public override string ToString()
        {
            return obj.ToString(Formatting.None);
        }
    }
}
