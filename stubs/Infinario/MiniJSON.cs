// Stand-in for the MiniJSON copy shipped in the Infinario SDK (also used by Facebook.MiniJSON):
// JSON text to and from plain objects (Dictionary<string, object>, List<object>, long, double,
// string, bool, null). Parsing and writing are handed on to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Infinario.MiniJSON {
    public static class Json {
        // Answers null when the text is not valid JSON.
        public static object Deserialize(string json) {
            if (json == null) return null;
            try {
                using (JsonDocument doc = JsonDocument.Parse(json)) {
                    return ToObject(doc.RootElement);
                }
            } catch (JsonException) {
                return null;
            }
        }

        public static string Serialize(object obj) {
            var stream = new MemoryStream();
            var options = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            using (var writer = new Utf8JsonWriter(stream, options)) {
                Write(writer, obj);
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        // Also the Parse stand-in's reader of its users file.
        internal static object ToObject(JsonElement element) {
            switch (element.ValueKind) {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (JsonProperty property in element.EnumerateObject()) {
                        dict[property.Name] = ToObject(property.Value);
                    }
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray()) {
                        list.Add(ToObject(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    long whole;
                    if (element.TryGetInt64(out whole)) return whole;
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        static void Write(Utf8JsonWriter writer, object value) {
            switch (value) {
                case null:
                    writer.WriteNullValue();
                    break;
                case string text:
                    writer.WriteStringValue(text);
                    break;
                case bool flag:
                    writer.WriteBooleanValue(flag);
                    break;
                case IDictionary dict:
                    writer.WriteStartObject();
                    foreach (DictionaryEntry entry in dict) {
                        writer.WritePropertyName(entry.Key.ToString());
                        Write(writer, entry.Value);
                    }
                    writer.WriteEndObject();
                    break;
                case IList list:
                    writer.WriteStartArray();
                    foreach (object item in list) {
                        Write(writer, item);
                    }
                    writer.WriteEndArray();
                    break;
                case char ch:
                    writer.WriteStringValue(ch.ToString());
                    break;
                case int or long or short or sbyte or byte or uint or ushort:
                    writer.WriteNumberValue(Convert.ToInt64(value));
                    break;
                case ulong big:
                    writer.WriteNumberValue(big);
                    break;
                case float single:
                    writer.WriteNumberValue(single);
                    break;
                case double number:
                    writer.WriteNumberValue(number);
                    break;
                case decimal money:
                    writer.WriteNumberValue(money);
                    break;
                default:
                    writer.WriteStringValue(value.ToString());
                    break;
            }
        }
    }
}
