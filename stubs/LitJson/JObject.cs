// Stand-in for LitJson's JObject: a JSON object, its members kept in the order they were added.
using System.Collections;
using System.Collections.Generic;

namespace LitJson
{
    public class JObject : JValue, IEnumerable<KeyValuePair<string, JValue>>
    {
        readonly Dictionary<string, JValue> _members;

        public JObject() : this(0)
        {
        }

        public JObject(int capacity) : base(JValueType.Object)
        {
            _members = new Dictionary<string, JValue>(capacity);
        }

        public int Count
        {
            get { return _members.Count; }
        }

        // A missing key reads as null, like a JSON null.
        public new JValue this[string key]
        {
            get { JValue v; _members.TryGetValue(key, out v); return v; }
            set { _members[key] = value; }
        }

        public JObject Add(string key, JValue value)
        {
            _members.Add(key, value);
            return this;
        }

        public bool TryGetValue(string key, out JValue value)
        {
            return _members.TryGetValue(key, out value);
        }

        public bool ContainsKey(string key)
        {
            return _members.ContainsKey(key);
        }

        public bool Remove(string key)
        {
            return _members.Remove(key);
        }

        public void Clear()
        {
            _members.Clear();
        }

        public IEnumerator<KeyValuePair<string, JValue>> GetEnumerator()
        {
            return _members.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        protected override void Write(JsonWriter writer)
        {
            writer.WriteObjectStart();
            foreach (var m in _members)
            {
                writer.WritePropertyName(m.Key);
                WriteJson(m.Value, writer);
            }
            writer.WriteObjectEnd();
        }
    }
}
