// Replaces SimpleJSON (the old line with JSONClass): leaves keep their text and are written quoted; System.Text.Json does the reading.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }

    public class JSONNode
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public virtual JSONNode this[int aIndex] { get { return null; } set { } }
        public virtual JSONNode this[string aKey] { get { return null; } set { } }
        public virtual string Value { get { return ""; } set { } }
        /// <summary>
        /// Adding to a plain node, or to a JSONClass without a key, does nothing in this stub; in
        /// SimpleJSON, Add(item) goes through the keyed Add with an empty key, so a JSONClass still
        /// stores the item.
        /// </summary>
        public virtual void Add(JSONNode aItem) { }
        internal virtual void Add(string aKey, JSONNode aItem) { }

        /// <summary>
        /// AsInt and AsFloat read and write with the invariant culture in this stub, so "1.5" means
        /// the same under any system culture; SimpleJSON's TryParse calls use the current culture.
        /// </summary>
        public virtual int AsInt
        {
            get { int v; return int.TryParse(Value, NumberStyles.Integer, Inv, out v) ? v : 0; }
            set { Value = value.ToString(Inv); }
        }

        public virtual float AsFloat
        {
            get { float v; return float.TryParse(Value, NumberStyles.Float, Inv, out v) ? v : 0f; }
            set { Value = value.ToString(Inv); }
        }

        public virtual bool AsBool
        {
            get { bool v; return bool.TryParse(Value, out v) ? v : !string.IsNullOrEmpty(Value); }
            set { Value = value ? "true" : "false"; }
        }

        public virtual JSONArray AsArray { get { return this as JSONArray; } }

        public static implicit operator JSONNode(string s) { return new JSONData(s); }
        public static implicit operator string(JSONNode d) { return d == null ? null : d.Value; }

        // A missing key reads as a lazy node that equals null.
        public static bool operator ==(JSONNode a, object b)
        {
            if (b == null && a is JSONLazyCreator) return true;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, object b) { return !(a == b); }
        public override bool Equals(object obj) { return ReferenceEquals(this, obj); }
        public override int GetHashCode() { return base.GetHashCode(); }

        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        internal virtual void Write(StringBuilder sb) { sb.Append("JSONNode"); }

        public static JSONNode Parse(string aJSON)
        {
            string t = aJSON == null ? "" : aJSON.Trim('\uFEFF', ' ', '\t', '\r', '\n');
            if (t.Length == 0 || (t[0] != '{' && t[0] != '[')) return null;
            var options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
            // Text that System.Text.Json rejects, such as an unquoted key, throws JsonException in
            // this stub; SimpleJSON's own parser reads such input without an error.
            using (var doc = JsonDocument.Parse(t, options))
                return From(doc.RootElement);
        }

        static JSONNode From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var c = new JSONClass();
                    foreach (var p in e.EnumerateObject()) c.Add(p.Name, From(p.Value));
                    return c;
                case JsonValueKind.Array:
                    var a = new JSONArray();
                    foreach (var i in e.EnumerateArray()) a.Add(From(i));
                    return a;
                case JsonValueKind.String:
                    return new JSONData(e.GetString());
                default:
                    return new JSONData(e.GetRawText());
            }
        }

        internal static void Quote(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s ?? "")
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
    }

    public class JSONData : JSONNode
    {
        string m_Data;

        public JSONData(string aData) { m_Data = aData; }

        public override string Value { get { return m_Data; } set { m_Data = value; } }

        internal override void Write(StringBuilder sb) { Quote(sb, m_Data); }
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> m_List = new List<JSONNode>();

        // [-1] (or any index past the end) appends on set.
        public override JSONNode this[int aIndex]
        {
            get { return aIndex < 0 || aIndex >= m_List.Count ? new JSONLazyCreator(this, null) : m_List[aIndex]; }
            set
            {
                if (aIndex < 0 || aIndex >= m_List.Count) m_List.Add(value);
                else m_List[aIndex] = value;
            }
        }

        public int Count { get { return m_List.Count; } }

        public override void Add(JSONNode aItem) { m_List.Add(aItem); }

        public JSONNode Remove(JSONNode aNode)
        {
            m_List.Remove(aNode);
            return aNode;
        }

        public IEnumerator GetEnumerator() { return m_List.GetEnumerator(); }

        internal override void Write(StringBuilder sb)
        {
            sb.Append("[ ");
            for (int i = 0; i < m_List.Count; i++)
            {
                if (i > 0) sb.Append(", ");
                m_List[i].Write(sb);
            }
            sb.Append(" ]");
        }
    }

    public class JSONClass : JSONNode
    {
        readonly Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();

        public override JSONNode this[string aKey]
        {
            get { JSONNode n; return m_Dict.TryGetValue(aKey, out n) ? n : new JSONLazyCreator(this, aKey); }
            set { m_Dict[aKey] = value; }
        }

        internal override void Add(string aKey, JSONNode aItem) { m_Dict[aKey] = aItem; }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('{');
            bool first = true;
            foreach (var kv in m_Dict)
            {
                if (!first) sb.Append(", ");
                first = false;
                Quote(sb, kv.Key);
                sb.Append(':');
                kv.Value.Write(sb);
            }
            sb.Append('}');
        }
    }

    // What a missing key or index returns: equals null, reads as "", and becomes real when written to (or read as a number, bool or array).
    sealed class JSONLazyCreator : JSONNode
    {
        readonly JSONNode m_Node;
        readonly string m_Key;

        internal JSONLazyCreator(JSONNode aNode, string aKey)
        {
            m_Node = aNode;
            m_Key = aKey;
        }

        /// <summary>
        /// In this stub, every write through the same lazy node adds again, so a second write under
        /// an index past the end appends a second item; SimpleJSON clears the lazy node's parent
        /// reference after its first write.
        /// </summary>
        void Set(JSONNode aVal)
        {
            if (m_Key == null) m_Node.Add(aVal);
            else m_Node.Add(m_Key, aVal);
        }

        public override JSONNode this[int aIndex]
        {
            get { return new JSONLazyCreator(this, null); }
            set { var t = new JSONArray(); t.Add(value); Set(t); }
        }

        public override JSONNode this[string aKey]
        {
            get { return new JSONLazyCreator(this, aKey); }
            set { var t = new JSONClass(); t.Add(aKey, value); Set(t); }
        }

        public override void Add(JSONNode aItem) { var t = new JSONArray(); t.Add(aItem); Set(t); }
        internal override void Add(string aKey, JSONNode aItem) { var t = new JSONClass(); t.Add(aKey, aItem); Set(t); }

        public override int AsInt
        {
            get { Set(new JSONData("0")); return 0; }
            set { Set(new JSONData(value.ToString(CultureInfo.InvariantCulture))); }
        }

        public override float AsFloat
        {
            get { Set(new JSONData("0")); return 0f; }
            set { Set(new JSONData(value.ToString(CultureInfo.InvariantCulture))); }
        }

        public override bool AsBool
        {
            get { Set(new JSONData("false")); return false; }
            set { Set(new JSONData(value ? "true" : "false")); }
        }

        public override JSONArray AsArray { get { var t = new JSONArray(); Set(t); return t; } }

        public override bool Equals(object obj) { return obj == null || ReferenceEquals(this, obj); }
        public override int GetHashCode() { return base.GetHashCode(); }
        internal override void Write(StringBuilder sb) { }
    }
}
