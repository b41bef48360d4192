// Stand-in for Facebook.MiniJSON (the small JSON reader/writer shipped with the Facebook SDK), over System.Text.Json:
// objects read as Dictionary<string,object>, arrays as List<object>, whole numbers as long, other numbers as double.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Facebook.MiniJSON {
    public static class Json {
        // Returns null for null or malformed text.
        public static object Deserialize(string json) {
            if (json == null) {
                return null;
            }
            try {
                using (var doc = JsonDocument.Parse(json)) {
                    return Read(doc.RootElement);
                }
            } catch (JsonException) {
                return null;
            }
        }

        static object Read(JsonElement e) {
            switch (e.ValueKind) {
            case JsonValueKind.Object:
                var d = new Dictionary<string, object>();
                foreach (var p in e.EnumerateObject()) {
                    d[p.Name] = Read(p.Value);
                }
                return d;
            case JsonValueKind.Array:
                var l = new List<object>();
                foreach (var v in e.EnumerateArray()) {
                    l.Add(Read(v));
                }
                return l;
            case JsonValueKind.String:
                return e.GetString();
            case JsonValueKind.Number:
                long n;
                return e.TryGetInt64(out n) ? (object)n : e.GetDouble();
            case JsonValueKind.True:
                return true;
            case JsonValueKind.False:
                return false;
            default:
                return null;
            }
        }

        public static string Serialize(object obj) {
            var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping })) {
                Write(w, obj);
            }
            return System.Text.Encoding.UTF8.GetString(ms.ToArray());
        }

        static void Write(Utf8JsonWriter w, object obj) {
            if (obj == null) {
                w.WriteNullValue();
            } else if (obj is string || obj is char || obj is Enum) {
                w.WriteStringValue(obj.ToString());
            } else if (obj is bool) {
                w.WriteBooleanValue((bool)obj);
            } else if (obj is IDictionary) {
                w.WriteStartObject();
                foreach (DictionaryEntry kv in (IDictionary)obj) {
                    w.WritePropertyName(kv.Key.ToString());
                    Write(w, kv.Value);
                }
                w.WriteEndObject();
            } else if (obj is IEnumerable) {
                w.WriteStartArray();
                foreach (object v in (IEnumerable)obj) {
                    Write(w, v);
                }
                w.WriteEndArray();
            } else if (obj is float) {
                w.WriteNumberValue((float)obj);
            } else if (obj is double) {
                w.WriteNumberValue((double)obj);
            } else if (obj is decimal) {
                w.WriteNumberValue((decimal)obj);
            } else if (obj is ulong) {
                w.WriteNumberValue((ulong)obj);
            } else if (obj.GetType().IsPrimitive) {
                w.WriteNumberValue(Convert.ToInt64(obj));
            } else {
                w.WriteStringValue(obj.ToString());
            }
        }
    }
}
