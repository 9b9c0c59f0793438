// Stand-in for Jayrock.Json, written for this project: only the members the client uses;
// parsing is handed to Newtonsoft.Json, and ToString() writes JSON text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using NJ = Newtonsoft.Json;

namespace Jayrock.Json
{
    /// <summary>A JSON object: string keys in insertion order; a missing key reads as null.</summary>
    public class JsonObject : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<string> _names = new List<string>();
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public JsonObject() { }

        public object this[string key]
        {
            get { object v; return key != null && _values.TryGetValue(key, out v) ? v : null; }
            set { Put(key, value); }
        }

        public void Put(string key, object value)
        {
            if (key == null) throw new ArgumentNullException("key");
            if (!_values.ContainsKey(key)) _names.Add(key);
            _values[key] = value;
        }

        /// <summary>Reads one JSON object from the reader and adds its members to this object.</summary>
        public void Import(JsonReader reader)
        {
            if (reader == null) throw new ArgumentNullException("reader");
            var obj = reader.ReadValue() as JsonObject;
            if (obj == null) throw new FormatException("Expected a JSON object.");
            foreach (var name in obj._names) Put(name, obj._values[name]);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            foreach (var name in _names) yield return new KeyValuePair<string, object>(name, _values[name]);
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public override string ToString() { return JsonText.Write(this); }
    }

    /// <summary>A JSON array of values (JsonObject, JsonArray, string, JsonNumber, bool or null).</summary>
    public class JsonArray : List<object>
    {
        public JsonArray() { }

        public int Length { get { return Count; } }
        public JsonObject GetObject(int index) { return this[index] as JsonObject; }
        public string GetString(int index) { object v = this[index]; return v == null ? null : v.ToString(); }

        public override string ToString() { return JsonText.Write(this); }
    }

    /// <summary>A JSON number, kept as its JSON text.</summary>
    public sealed class JsonNumber
    {
        private readonly string _text;

        public JsonNumber(string text)
        {
            if (text == null) throw new ArgumentNullException("text");
            _text = text;
        }

        public override string ToString() { return _text; }
    }

    /// <summary>Reads JSON values.</summary>
    public abstract class JsonReader
    {
        /// <summary>Reads the next whole value: JsonObject, JsonArray, string, JsonNumber, bool or null.</summary>
        public abstract object ReadValue();
    }

    /// <summary>Reads JSON text from a TextReader.</summary>
    public class JsonTextReader : JsonReader
    {
        private readonly NJ.JsonTextReader _reader;

        public JsonTextReader(TextReader reader)
        {
            if (reader == null) throw new ArgumentNullException("reader");
            _reader = new NJ.JsonTextReader(reader)
            {
                DateParseHandling = NJ.DateParseHandling.None,
                FloatParseHandling = NJ.FloatParseHandling.Decimal,
                SupportMultipleContent = true,
            };
        }

        public override object ReadValue()
        {
            if (!_reader.Read()) throw new EndOfStreamException("No more JSON values.");
            return Convert(JToken.ReadFrom(_reader));
        }

        private static object Convert(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var obj = new JsonObject();
                    foreach (var p in (JObject)token) obj.Put(p.Key, Convert(p.Value));
                    return obj;
                case JTokenType.Array:
                    var arr = new JsonArray();
                    foreach (var item in (JArray)token) arr.Add(Convert(item));
                    return arr;
                case JTokenType.Integer:
                case JTokenType.Float:
                    // Formatted back from the parsed value (integer or decimal), which keeps the text
                    // for ordinary numbers such as 12 or 1.5.
                    return new JsonNumber(((JValue)token).ToString(CultureInfo.InvariantCulture));
                case JTokenType.Boolean:
                    return (bool)token;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return (string)token;
            }
        }
    }

    /// <summary>Writes values as JSON text.</summary>
    internal static class JsonText
    {
        public static string Write(object value)
        {
            var sb = new StringBuilder();
            Write(sb, value);
            return sb.ToString();
        }

        private static void Write(StringBuilder sb, object value)
        {
            if (value == null) { sb.Append("null"); return; }
            if (value is bool) { sb.Append((bool)value ? "true" : "false"); return; }
            if (value is JsonNumber) { sb.Append(value.ToString()); return; }
            if (value is int || value is long || value is short || value is byte || value is sbyte
                || value is uint || value is ulong || value is ushort || value is decimal)
            {
                sb.Append(System.Convert.ToString(value, CultureInfo.InvariantCulture));
                return;
            }
            if (value is double || value is float)
            {
                double d = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                if (double.IsNaN(d) || double.IsInfinity(d)) sb.Append("null");
                else sb.Append(d.ToString("R", CultureInfo.InvariantCulture));
                return;
            }
            var obj = value as JsonObject;
            if (obj != null)
            {
                sb.Append('{');
                bool first = true;
                foreach (var kv in obj)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    sb.Append(NJ.JsonConvert.ToString(kv.Key)).Append(':');
                    Write(sb, kv.Value);
                }
                sb.Append('}');
                return;
            }
            if (!(value is string))
            {
                var list = value as IEnumerable;
                if (list != null)
                {
                    sb.Append('[');
                    bool first = true;
                    foreach (var item in list)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        Write(sb, item);
                    }
                    sb.Append(']');
                    return;
                }
            }
            sb.Append(NJ.JsonConvert.ToString(value.ToString()));
        }
    }
}
