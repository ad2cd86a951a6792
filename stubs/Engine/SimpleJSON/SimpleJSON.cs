// Stand-in for the SimpleJSON asset: same node model (missing keys give a lazy node that == null), parsing done by Newtonsoft.Json.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            // Blank text gives an empty string node in this stub, while SimpleJSON's own parser
            // returns null for it.
            if (aJSON.Trim() == "")
                return new JSONData("", true);
            var reader = new JsonTextReader(new StringReader(aJSON)) { DateParseHandling = DateParseHandling.None };
            return From(JToken.ReadFrom(reader));
        }

        static JSONNode From(JToken t)
        {
            switch (t.Type)
            {
                case JTokenType.Object:
                    var obj = new JSONObject();
                    foreach (var p in (JObject)t)
                        obj[p.Key] = From(p.Value);
                    return obj;
                case JTokenType.Array:
                    var arr = new JSONArray();
                    foreach (var c in t)
                        arr.list.Add(From(c));
                    return arr;
                case JTokenType.Null:
                    return new JSONNull();
                case JTokenType.String:
                    return new JSONData((string)t, true);
                case JTokenType.Boolean:
                    return new JSONData((bool)t ? "true" : "false", false);
                default:
                    return new JSONData(((JValue)t).ToString(CultureInfo.InvariantCulture), false);
            }
        }
    }

    public abstract class JSONNode : IEnumerable
    {
        public virtual JSONNode this[string aKey] { get { return null; } set { } }
        public virtual JSONNode this[int aIndex] { get { return null; } set { } }
        public virtual string Value { get { return ""; } set { } }
        public virtual int Count { get { return 0; } }

        public virtual int AsInt { get { return (int)Number(); } set { Value = value.ToString(CultureInfo.InvariantCulture); } }
        public virtual float AsFloat { get { return (float)Number(); } set { Value = value.ToString(CultureInfo.InvariantCulture); } }
        public virtual bool AsBool
        {
            get { bool v; return bool.TryParse(Value, out v) ? v : !string.IsNullOrEmpty(Value); }
            set { Value = value ? "true" : "false"; }
        }
        public virtual JSONArray AsArray { get { return this as JSONArray; } }

        double Number()
        {
            double v;
            return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0.0;
        }

        public virtual IEnumerator GetEnumerator() { yield break; }

        public static implicit operator JSONNode(string s) { return s == null ? (JSONNode)new JSONNull() : new JSONData(s, true); }
        // a JSON null reads as "null" (the game compares it so); a missing key reads as null
        public static implicit operator string(JSONNode d) { return d is null || d is JSONLazyCreator ? null : d.Value; }

        static bool IsNull(object o) { return o == null || o is JSONNull || o is JSONLazyCreator; }
        public static bool operator ==(JSONNode a, object b) { return ReferenceEquals(a, b) || (IsNull(a) ? IsNull(b) : a.Equals(b)); }
        public static bool operator !=(JSONNode a, object b) { return !(a == b); }

        internal static string Quote(string s) { return JsonConvert.ToString(s); }
    }

    // A leaf value: a string (quoted) or a number/bool kept as its JSON text.
    public class JSONData : JSONNode
    {
        string data;
        bool quoted;
        public JSONData(string aData, bool aQuoted) { data = aData; quoted = aQuoted; }
        public override string Value { get { return data; } set { data = value; } }
        public override string ToString() { return quoted ? Quote(data) : data; }
    }

    public class JSONNull : JSONData
    {
        public JSONNull() : base("null", false) { }
        public override bool AsBool { get { return false; } set { } }
    }

    public class JSONArray : JSONNode
    {
        internal List<JSONNode> list = new List<JSONNode>();

        public override JSONNode this[int aIndex]
        {
            get { return aIndex < 0 || aIndex >= list.Count ? new JSONLazyCreator(this) : list[aIndex]; }
            set
            {
                if (value == null) value = new JSONNull();
                if (aIndex < 0 || aIndex >= list.Count) list.Add(value); else list[aIndex] = value;
            }
        }
        public override JSONNode this[string aKey]
        {
            get { return new JSONLazyCreator(this); }
            set { list.Add(value == null ? new JSONNull() : value); }
        }
        public override int Count { get { return list.Count; } }
        public override IEnumerator GetEnumerator() { return list.GetEnumerator(); }
        public override string ToString() { return "[" + string.Join(",", list) + "]"; }
    }

    public class JSONObject : JSONNode
    {
        Dictionary<string, JSONNode> dict = new Dictionary<string, JSONNode>();

        public override JSONNode this[string aKey]
        {
            get { JSONNode n; return dict.TryGetValue(aKey, out n) ? n : new JSONLazyCreator(this, aKey); }
            set { dict[aKey] = value == null ? new JSONNull() : value; }
        }
        public override JSONNode this[int aIndex]
        {
            get { return aIndex < 0 || aIndex >= dict.Count ? null : dict.ElementAt(aIndex).Value; }
            set { if (aIndex >= 0 && aIndex < dict.Count) this[dict.ElementAt(aIndex).Key] = value; }
        }
        public override int Count { get { return dict.Count; } }
        public override IEnumerator GetEnumerator() { return dict.Values.GetEnumerator(); }
        public override string ToString()
        {
            return "{" + string.Join(",", dict.Select(p => Quote(p.Key) + ":" + p.Value.ToString())) + "}";
        }
    }

    // What a missing key or index returns: == null, and writing through it adds the value to its parent.
    internal class JSONLazyCreator : JSONNode
    {
        JSONNode node;
        string key;
        public JSONLazyCreator(JSONNode aNode, string aKey = null) { node = aNode; key = aKey; }

        T Set<T>(T val) where T : JSONNode
        {
            if (key == null) node[node.Count] = val; else node[key] = val;
            return val;
        }

        public override JSONNode this[int aIndex]
        {
            get { return new JSONLazyCreator(this); }
            set { Set(new JSONArray())[0] = value; }
        }
        public override JSONNode this[string aKey]
        {
            get { return new JSONLazyCreator(this, aKey); }
            set { Set(new JSONObject())[aKey] = value; }
        }
        public override int AsInt { get { Set(new JSONData("0", false)); return 0; } set { Set(new JSONData(value.ToString(CultureInfo.InvariantCulture), false)); } }
        public override float AsFloat { get { Set(new JSONData("0", false)); return 0; } set { Set(new JSONData(value.ToString(CultureInfo.InvariantCulture), false)); } }
        public override bool AsBool { get { Set(new JSONData("false", false)); return false; } set { Set(new JSONData(value ? "true" : "false", false)); } }
        public override JSONArray AsArray { get { return Set(new JSONArray()); } }
        public override string ToString() { return "null"; }
    }
}
