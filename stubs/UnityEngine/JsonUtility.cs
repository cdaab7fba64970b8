// Stand-in for the Unity engine: JsonUtility over Unity's serialization rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
                return "";
            var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                WriteObject(w, obj, 0);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            w.WriteStartObject();
            if (depth <= 10)
                foreach (FieldInfo f in Serialization.Fields(obj.GetType(), false))
                {
                    w.WritePropertyName(f.Name);
                    WriteValue(w, f.GetValue(obj), f.FieldType, depth);
                }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
        {
            if (t == typeof(string))
                w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool))
                w.WriteBooleanValue((bool)v);
            else if (t == typeof(float) || t == typeof(double))
            {
                double d = Convert.ToDouble(v);
                if (double.IsFinite(d) && t == typeof(float))
                    w.WriteNumberValue((float)v);
                else
                    w.WriteNumberValue(double.IsFinite(d) ? d : 0d);
            }
            else if (t == typeof(ulong))
                w.WriteNumberValue((ulong)v);
            else if (t.IsEnum || t.IsPrimitive)
                w.WriteNumberValue(Convert.ToInt64(v));
            else if (typeof(Object).IsAssignableFrom(t))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", v is Object o && o != null ? o.GetInstanceID() : 0);
                w.WriteEndObject();
            }
            else if (t.IsArray || t.IsGenericType)
            {
                Type elem = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                w.WriteStartArray();
                if (v != null)
                    foreach (object item in (IEnumerable)v)
                        WriteValue(w, item, elem, depth);
                w.WriteEndArray();
            }
            else
                WriteObject(w, v ?? Serialization.Create(t), depth + 1);
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            // Malformed JSON makes JsonDocument.Parse throw a JsonException in this stub, unlike
            // Unity, which throws an ArgumentException that reports a JSON parse error.
            using (JsonDocument doc = JsonDocument.Parse(json))
                return ReadObject(doc.RootElement, Serialization.Create(type));
        }
        static object ReadObject(JsonElement e, object target)
        {
            if (e.ValueKind != JsonValueKind.Object)
                return target;
            foreach (FieldInfo f in Serialization.Fields(target.GetType(), false))
                if (e.TryGetProperty(f.Name, out JsonElement p))
                    f.SetValue(target, ReadValue(p, f.FieldType, f.GetValue(target)));
            return target;
        }

        static object ReadValue(JsonElement e, Type t, object existing)
        {
            JsonValueKind k = e.ValueKind;
            if (t == typeof(string))
                return k == JsonValueKind.String ? e.GetString() : k == JsonValueKind.Null ? existing : e.GetRawText();
            if (t == typeof(bool))
                return k == JsonValueKind.True || k == JsonValueKind.False ? e.GetBoolean() : existing;
            if ((t.IsPrimitive || t.IsEnum) && k == JsonValueKind.Number)
            {
                if (t == typeof(float))
                    return e.GetSingle();
                if (t == typeof(double))
                    return e.GetDouble();
                if (t == typeof(ulong))
                    return e.GetUInt64();
                long n = e.TryGetInt64(out long l) ? l : (long)e.GetDouble();
                return t.IsEnum ? Enum.ToObject(t, n) : Convert.ChangeType(n, t);
            }
            if (t.IsEnum && k == JsonValueKind.String)
                return Enum.Parse(t, e.GetString());
            if ((t.IsArray || t.IsGenericType) && k == JsonValueKind.Array)
            {
                Type elem = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = new List<object>();
                foreach (JsonElement item in e.EnumerateArray())
                    items.Add(ReadValue(item, elem, elem.IsValueType ? Activator.CreateInstance(elem) : null));
                IList result = t.IsArray ? Array.CreateInstance(elem, items.Count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < items.Count; i++)
                    if (t.IsArray)
                        result[i] = items[i];
                    else
                        result.Add(items[i]);
                return result;
            }
            if (k == JsonValueKind.Object && !typeof(Object).IsAssignableFrom(t) && !t.IsPrimitive)
                return ReadObject(e, existing ?? Serialization.Create(t));
            return existing;
        }
    }
}
