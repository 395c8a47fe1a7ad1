// Stand-in for Unity's JsonUtility on System.Text.Json: public and [SerializeField] fields only, Unity's value rules.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using UnityEngine.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms)) WriteObject(w, obj, 0);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            if (typeof(Object).IsAssignableFrom(typeof(T))) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + typeof(T).Name + ".'");
            using var doc = JsonDocument.Parse(json);
            if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
            return (T)ReadObject(doc.RootElement, typeof(T), null, 0);
        }

        static void WriteObject(Utf8JsonWriter w, object o, int depth)
        {
            w.WriteStartObject();
            foreach (var f in Serial.Fields(o.GetType(), true))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(o), f.FieldType, depth);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
        {
            if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t == typeof(float) || t == typeof(double))
            {
                double d = Convert.ToDouble(v);
                if (double.IsFinite(d)) { if (v is float f) w.WriteNumberValue(f); else w.WriteNumberValue(d); }
                else w.WriteStringValue(d.ToString(CultureInfo.InvariantCulture));
            }
            else if (t.IsEnum || t.IsPrimitive)
            {
                if (t == typeof(ulong) || (t.IsEnum && Enum.GetUnderlyingType(t) == typeof(ulong))) w.WriteNumberValue(Convert.ToUInt64(v));
                else w.WriteNumberValue(Convert.ToInt64(v));
            }
            else if (typeof(Object).IsAssignableFrom(t))
            {
                w.WriteStartObject(); w.WriteNumber("instanceID", v is Object o && o ? o.m_Id : 0); w.WriteEndObject();
            }
            else if (t.IsArray || Serial.IsList(t))
            {
                var e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                w.WriteStartArray();
                if (v != null) foreach (var x in (IList)v) WriteValue(w, x, e, depth);
                w.WriteEndArray();
            }
            else if (depth < 10) WriteObject(w, v ?? Serial.New(t), depth + 1);
            else w.WriteNullValue();
        }

        static object ReadObject(JsonElement e, Type t, object target, int depth)
        {
            target ??= Serial.New(t);
            foreach (var f in Serial.Fields(t, true))
            {
                if (!e.TryGetProperty(f.Name, out var v))
                {
                    bool found = false;
                    foreach (FormerlySerializedAsAttribute a in f.GetCustomAttributes(typeof(FormerlySerializedAsAttribute), false))
                        if (e.TryGetProperty(a.oldName, out v)) { found = true; break; }
                    if (!found) continue;
                }
                f.SetValue(target, ReadValue(v, f.FieldType, f.GetValue(target), depth));
            }
            return target;
        }

        static object ReadValue(JsonElement v, Type t, object existing, int depth)
        {
            if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ValueKind == JsonValueKind.Null ? "" : v.GetRawText();
            if (t == typeof(bool)) return v.ValueKind == JsonValueKind.True || (v.ValueKind == JsonValueKind.Number && v.GetDouble() != 0);
            if (t == typeof(float) || t == typeof(double))
            {
                double d = v.ValueKind == JsonValueKind.String ? double.Parse(v.GetString(), CultureInfo.InvariantCulture) : v.GetDouble();
                return t == typeof(float) ? (object)(float)d : d;
            }
            if (t.IsEnum) return Enum.ToObject(t, v.TryGetInt64(out var n) ? n : (long)v.GetDouble());
            if (t.IsPrimitive) return Convert.ChangeType(v.TryGetInt64(out var n) ? n : v.TryGetUInt64(out var u) ? u : (object)Math.Round(v.GetDouble()), t, CultureInfo.InvariantCulture);
            if (typeof(Object).IsAssignableFrom(t)) return null;
            if (t.IsArray || Serial.IsList(t))
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                int count = v.ValueKind == JsonValueKind.Array ? v.GetArrayLength() : 0;
                IList list = t.IsArray ? Array.CreateInstance(et, count) : (IList)Activator.CreateInstance(t, count);
                int i = 0;
                if (count > 0)
                    foreach (var x in v.EnumerateArray())
                    {
                        var item = ReadValue(x, et, null, depth + 1);
                        if (t.IsArray) list[i++] = item; else list.Add(item);
                    }
                return list;
            }
            if (v.ValueKind != JsonValueKind.Object || depth >= 10) return existing ?? Serial.New(t);
            return ReadObject(v, t, existing, depth + 1);
        }
    }
}
