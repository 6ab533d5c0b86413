using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace WelroRa.URIResource
{
    /// <summary>
    /// JSON值: an object, an array, a string, a number or a boolean
    /// </summary>
    public class JsonData : IJsonWrapper, IDictionary
    {
        //
        // Members
        //

        //  数组的元素
        internal List<JsonData> inst_array;

        //  对象的成员, in the order they were set
        internal IDictionary<string, JsonData> inst_object;

        //  字符串、数字或布尔值
        private object inst_value;

        /// <summary>
        /// Decides how Write and ToString read the fields; a container left over from an earlier
        /// type is ignored.
        /// </summary>
        private JsonType type;

        //
        // Constructors
        //

        public JsonData() { }

        public JsonData(JsonType type) { SetJsonType(type); }

        /// <summary>
        /// Wraps a simple value: a Guid or DateTime as text, a byte[] as Base64 text. Any other
        /// object, such as a list or a class, is converted by JsonMapper.ToObject.
        /// </summary>
        public JsonData(object obj)
        {
            // A null obj falls through to JsonMapper.ToObject, like any type not listed here.
            if (obj is string) SetString((string)obj);
            else if (obj is int) SetInt((int)obj);
            else if (obj is long) SetLong((long)obj);
            else if (obj is float || obj is double) SetDouble(Convert.ToDouble(obj));
            else if (obj is bool) SetBoolean((bool)obj);
            else if (obj is Guid) SetString(obj.ToString());
            else if (obj is DateTime) SetString(((DateTime)obj).ToString("o"));
            else if (obj is byte[]) SetString(Convert.ToBase64String((byte[])obj));
            else
            {
                // This instance takes over the list or dictionary of the converted value, so both
                // share them. inst_value is not copied, so the result is only meaningful when the
                // conversion gives an object or array.
                JsonData data = JsonMapper.ToObject(obj);
                type = data.type;
                inst_array = data.inst_array;
                inst_object = data.inst_object;
            }
        }

        //
        // Properties
        //

        public bool IsArray { get { return type == JsonType.Array; } }

        /// <summary>
        /// 数组的元素数或对象的成员数
        /// </summary>
        public int Count { get { return IsArray ? inst_array.Count : inst_object.Count; } }

        /// <summary>
        /// 对象的成员; getting a missing key throws KeyNotFoundException
        /// </summary>
        public JsonData this[string key]
        {
            // Needs an object; for other types inst_object is null. Setting an existing key
            // replaces its value.
            get { return inst_object[key]; }
            set { inst_object[key] = value; }
        }

        /// <summary>
        /// 数组的元素
        /// </summary>
        public JsonData this[int index]
        {
            // Needs an array. Index must be in 0..Count-1, or List throws
            // ArgumentOutOfRangeException.
            get { return inst_array[index]; }
            set { inst_array[index] = value; }
        }

        //
        // Methods
        //

        public void SetString(string val) { type = JsonType.String; inst_value = val; }

        /// <summary>
        /// Switching to a simple value leaves any list or dictionary in place; only type and
        /// inst_value decide the output.
        /// </summary>
        public void SetInt(int val) { type = JsonType.Int; inst_value = val; }

        public void SetLong(long val) { type = JsonType.Long; inst_value = val; }

        public void SetDouble(double val) { type = JsonType.Double; inst_value = val; }

        public void SetBoolean(bool val) { type = JsonType.Boolean; inst_value = val; }

        public void SetJsonType(JsonType type)
        {
            this.type = type;
            // Existing containers are kept, so switching back restores earlier members. One is
            // created only on first use.
            if (type == JsonType.Object && inst_object == null) inst_object = new Dictionary<string, JsonData>();
            if (type == JsonType.Array && inst_array == null) inst_array = new List<JsonData>();
        }

        /// <summary>
        /// 添加数组元素
        /// </summary>
        public void Add(JsonData value) { inst_array.Add(value); }

        /// <summary>
        /// Throws InvalidCastException for any wrapper that is not a JsonData.
        /// </summary>
        void IJsonWrapper.Add(IJsonWrapper value) { Add((JsonData)value); }

        /// <summary>
        /// The plain text of a string, number or boolean, as Convert reads it back; JSON text for
        /// an object or array.
        /// </summary>
        public override string ToString()
        {
            if (type == JsonType.Double) return ((double)inst_value).ToString("R");
            // Booleans give "True"/"False", which Convert.ToBoolean accepts. Objects and arrays
            // have no inst_value and fall back to JSON text.
            return inst_value != null ? inst_value.ToString() : ToJson();
        }

        /// <summary>
        /// 转化为JSON文本
        /// </summary>
        public string ToJson()
        {
            StringBuilder json = new StringBuilder();
            Write(json, this);
            return json.ToString();
        }

        private static void Write(StringBuilder json, JsonData data)
        {
            // A null element, such as one added with Add(null), is written as null.
            switch (data == null ? JsonType.None : data.type)
            {
                case JsonType.Object:
                    json.Append('{');
                    foreach (KeyValuePair<string, JsonData> member in data.inst_object)
                    {
                        // The last character is '{' only right after the opening brace, because
                        // every value ends in '}', ']', '"', a digit or a letter. So the first
                        // member gets no comma.
                        if (json[json.Length - 1] != '{') json.Append(',');
                        // Keys go through the same escaping as string values.
                        WriteString(json, member.Key);
                        json.Append(':');
                        Write(json, member.Value);
                    }
                    json.Append('}');
                    break;
                case JsonType.Array:
                    json.Append('[');
                    foreach (JsonData element in data.inst_array)
                    {
                        // The same rule as for members: no comma before the first element.
                        if (json[json.Length - 1] != '[') json.Append(',');
                        Write(json, element);
                    }
                    json.Append(']');
                    break;
                case JsonType.String:
                    WriteString(json, (string)data.inst_value);
                    break;
                case JsonType.Boolean:
                    json.Append((bool)data.inst_value ? "true" : "false");
                    break;
                case JsonType.Double:
                    // A whole number keeps a fraction, so that it is read back as a double.
                    string number = ((double)data.inst_value).ToString("R", CultureInfo.InvariantCulture);
                    json.Append(number);
                    // 2.0 formats as "2" and becomes "2.0". 1E+20 already has an exponent; "R"
                    // writes it with an upper-case E, so no fraction is added.
                    if (number.IndexOfAny(new char[] { '.', 'E' }) < 0) json.Append(".0");
                    break;
                case JsonType.Int:
                case JsonType.Long:
                    // Invariant culture keeps the minus sign plain ASCII whatever the current
                    // culture is.
                    json.Append(Convert.ToString(data.inst_value, CultureInfo.InvariantCulture));
                    break;
                default:
                    json.Append("null");
                    break;
            }
        }

        private static void WriteString(StringBuilder json, string text)
        {
            json.Append('"');
            // text must not be null; foreach over null throws NullReferenceException.
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': json.Append("\\\""); break;
                    case '\\': json.Append("\\\\"); break;
                    case '\b': json.Append("\\b"); break;
                    case '\f': json.Append("\\f"); break;
                    case '\n': json.Append("\\n"); break;
                    case '\r': json.Append("\\r"); break;
                    case '\t': json.Append("\\t"); break;
                    default:
                        if (c < ' ') json.AppendFormat("\\u{0:x4}", (int)c);
                        else json.Append(c);
                        break;
                }
            }
            json.Append('"');
        }

        //
        // IDictionary over the members of an object: JsonMapper sets an object's keys through it
        //

        private IDictionary Members { get { return (IDictionary)inst_object; } }

        /// <summary>
        /// Works only while inst_object is the Dictionary that SetJsonType creates. A non-string
        /// key or a non-JsonData value is rejected with an ArgumentException.
        /// </summary>
        object IDictionary.this[object key]
        {
            get { return Members[key]; }
            set { Members[key] = value; }
        }

        bool IDictionary.IsFixedSize { get { return Members.IsFixedSize; } }

        bool IDictionary.IsReadOnly { get { return Members.IsReadOnly; } }

        ICollection IDictionary.Keys { get { return Members.Keys; } }

        ICollection IDictionary.Values { get { return Members.Values; } }

        bool ICollection.IsSynchronized { get { return Members.IsSynchronized; } }

        object ICollection.SyncRoot { get { return Members.SyncRoot; } }

        /// <summary>
        /// Unlike the indexer setter, this throws on a key that is already present.
        /// </summary>
        void IDictionary.Add(object key, object value) { Members.Add(key, value); }

        void IDictionary.Clear() { Members.Clear(); }

        bool IDictionary.Contains(object key) { return Members.Contains(key); }

        IDictionaryEnumerator IDictionary.GetEnumerator() { return Members.GetEnumerator(); }

        void IDictionary.Remove(object key) { Members.Remove(key); }

        void ICollection.CopyTo(Array array, int index) { Members.CopyTo(array, index); }

        /// <summary>
        /// Enumerates object members as DictionaryEntry. An array has no members, so its elements
        /// are reached only through the int indexer.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() { return Members.GetEnumerator(); }
    }
}
