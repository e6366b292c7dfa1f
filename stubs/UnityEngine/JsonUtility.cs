// Stand-in for Unity's JsonUtility: Unity's field rules, read and written with System.Text.Json's reader and writer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const int MaxDepth = 10; // Unity's serialization depth limit (guards self-referencing types)
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new();

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            using var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions
                   { Indented = prettyPrint, IndentSize = 4, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                WriteObject(w, obj, obj.GetType(), 0);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return default;
            // Unity refuses MonoBehaviour and ScriptableObject types in FromJson and asks for
            // FromJsonOverwrite, while this stub creates them like any other type.
            object obj = Create(typeof(T));
            Read(json, obj);
            return (T)obj;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrWhiteSpace(json)) return;
            Read(json, objectToOverwrite);
        }

        // ---- fields ----
        static FieldInfo[] Fields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var cached)) return cached;
                var chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                {
                    if (t.Assembly == typeof(Object).Assembly && typeof(Object).IsAssignableFrom(t)) break; // engine base classes
                    chain.Insert(0, t);
                }
                var list = new List<FieldInfo>();
                foreach (Type t in chain)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType, true))
                            list.Add(f);
                return fieldCache[type] = list.ToArray();
            }
        }

        static Type ElementType(Type t) =>
            t.IsArray && t.GetArrayRank() == 1 ? t.GetElementType()
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        // Unity's serializer rule for a field type; Instantiate uses it too.
        internal static bool Serializable(Type t, bool collectionAllowed)
        {
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || typeof(Object).IsAssignableFrom(t)) return true;
            Type e = ElementType(t);
            if (e != null) return collectionAllowed && Serializable(e, false);
            if (t.Assembly == typeof(object).Assembly || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        internal static object Create(Type type)
        {
            if (type.IsValueType) return Activator.CreateInstance(type);
            return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
        }

        // ---- writing ----
        static void WriteObject(Utf8JsonWriter w, object obj, Type type, int depth)
        {
            w.WriteStartObject();
            if (depth <= MaxDepth)
                foreach (var f in Fields(type))
                {
                    w.WritePropertyName(f.Name);
                    WriteValue(w, f.GetValue(obj), f.FieldType, depth + 1);
                }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
        {
            if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t == typeof(float)) WriteReal(w, (float)v, ((float)v).ToString("R", CultureInfo.InvariantCulture));
            else if (t == typeof(double)) WriteReal(w, (double)v, ((double)v).ToString("R", CultureInfo.InvariantCulture));
            else if (t.IsEnum || t.IsPrimitive) w.WriteNumberValue(Convert.ToInt64(v, CultureInfo.InvariantCulture));
            else if (typeof(Object).IsAssignableFrom(t))
            {
                // Object references are not restored by this stand-in; Unity writes the instance id.
                w.WriteStartObject(); w.WriteNumber("instanceID", 0); w.WriteEndObject();
            }
            else if (ElementType(t) is Type e)
            {
                w.WriteStartArray();
                if (v != null) foreach (object item in (IList)v) WriteValue(w, item, e, depth);
                w.WriteEndArray();
            }
            else WriteObject(w, v ?? Create(t), t, depth);
        }

        // NaN and infinities have no JSON number form: written as strings, read back as numbers.
        static void WriteReal(Utf8JsonWriter w, double d, string text)
        {
            if (double.IsFinite(d)) w.WriteRawValue(text, true);
            else w.WriteStringValue(text);
        }

        // ---- reading ----
        static void Read(string json, object target)
        {
            using var doc = JsonDocument.Parse(json);
            if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
            Populate(doc.RootElement, target, target.GetType());
        }

        static void Populate(JsonElement e, object target, Type type)
        {
            foreach (var f in Fields(type))
                if (e.TryGetProperty(f.Name, out var v) && ReadValue(v, f.FieldType, f.GetValue(target), out object value))
                    f.SetValue(target, value);
        }

        // Converts a JSON value to type t; false leaves the field as it was (wrong kind or an object reference).
        static bool ReadValue(JsonElement e, Type t, object existing, out object value)
        {
            value = null;
            switch (e.ValueKind)
            {
                case JsonValueKind.String when t == typeof(string): value = e.GetString(); return true;
                case JsonValueKind.True or JsonValueKind.False when t == typeof(bool): value = e.GetBoolean(); return true;
                case JsonValueKind.Number or JsonValueKind.String when t == typeof(float) || t == typeof(double):
                {
                    string s = e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
                    if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return false;
                    value = t == typeof(float) ? (object)float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture) : d;
                    return true;
                }
                case JsonValueKind.Number when t.IsEnum || t.IsPrimitive && t != typeof(bool):
                {
                    Type n = t.IsEnum ? Enum.GetUnderlyingType(t) : t;
                    object number;
                    try
                    {
                        number = e.TryGetInt64(out long l) ? Convert.ChangeType(l, n, CultureInfo.InvariantCulture)
                            : Convert.ChangeType(Math.Truncate(e.GetDouble()), n, CultureInfo.InvariantCulture);
                    }
                    catch (OverflowException) { return false; }
                    value = t.IsEnum ? Enum.ToObject(t, number) : number;
                    return true;
                }
                case JsonValueKind.Array when ElementType(t) is Type et:
                {
                    var items = new List<object>();
                    foreach (var item in e.EnumerateArray())
                        items.Add(ReadValue(item, et, null, out object x) ? x : Default(et));
                    if (t.IsArray)
                    {
                        var arr = Array.CreateInstance(et, items.Count);
                        for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                        value = arr;
                    }
                    else
                    {
                        var list = (IList)Activator.CreateInstance(t);
                        foreach (var x in items) list.Add(x);
                        value = list;
                    }
                    return true;
                }
                case JsonValueKind.Object when !t.IsPrimitive && t != typeof(string) && !t.IsEnum && ElementType(t) == null && !typeof(Object).IsAssignableFrom(t):
                    value = existing ?? Create(t);
                    Populate(e, value, t);
                    return true;
            }
            return false;
        }

        static object Default(Type t) =>
            t == typeof(string) ? "" : t.IsValueType ? Activator.CreateInstance(t)
            : typeof(Object).IsAssignableFrom(t) || ElementType(t) != null ? null : Create(t);
    }
}
