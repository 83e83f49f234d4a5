// Stand-in for UnityEngine.JsonUtility: the fields Unity serializes (public or [SerializeField],
// not [NonSerialized] or readonly) of primitives, enums (as numbers), strings, [Serializable]
// classes and structs, Unity's value types (Vector2 as {"x":..,"y":..}), arrays and List<T>.
// Like Unity, a null string is written as "", a null list or array as [], a null class as its
// defaults; other field types are skipped. Written with System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    /// <summary>
    /// The stub offers only ToJson with an explicit prettyPrint flag and FromJson&lt;T&gt;; Unity
    /// also has a one-argument ToJson, FromJson(string, Type) and FromJsonOverwrite, none of which
    /// exist here.
    /// </summary>
    public static class JsonUtility
    {
        const int MaxDepth = 10;

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var stream = new MemoryStream();
            var options = new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            using (var w = new Utf8JsonWriter(stream, options)) WriteObject(w, obj, obj.GetType(), 0);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            if (typeof(Object).IsAssignableFrom(typeof(T)))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + typeof(T).Name + ".'");
            var node = JsonNode.Parse(json) as JsonObject ?? throw new ArgumentException("JSON must represent an object type.");
            return (T)ReadObject(node, typeof(T));
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            // This filter drops every field whose type derives from UnityEngine.Object, because
            // Element rejects such types; Unity's JsonUtility instead writes such a reference as a
            // small object holding its instance ID.
            return chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsNotSerialized && !f.IsInitOnly && Supported(f.FieldType));
        }

        static bool Supported(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Element(t.GetElementType());
            if (IsList(t)) return Element(t.GetGenericArguments()[0]);
            return Element(t);
        }

        // Unity serializes no arrays of arrays or lists of lists.
        static bool Element(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string)
            || (!t.IsArray && !IsList(t) && !t.IsAbstract && !t.IsGenericType && t.Assembly != typeof(object).Assembly
                && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                && (t.IsSerializable || (t.IsValueType && t.Assembly == typeof(JsonUtility).Assembly)));

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static object New(Type t) =>
            t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        // ---- writing --------------------------------------------------------------------------

        static void WriteObject(Utf8JsonWriter w, object obj, Type type, int depth)
        {
            w.WriteStartObject();
            if (depth <= MaxDepth)
            {
                obj ??= New(type);
                foreach (var f in Fields(type))
                {
                    w.WritePropertyName(f.Name);
                    WriteValue(w, f.GetValue(obj), f.FieldType, depth + 1);
                }
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type type, int depth)
        {
            if (type == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (type == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (type.IsEnum) w.WriteNumberValue(Convert.ToInt64(v));
            else if (type == typeof(float) || type == typeof(double))
            {
                double d = Convert.ToDouble(v);
                if (double.IsNaN(d) || double.IsInfinity(d)) w.WriteStringValue(d.ToString(CultureInfo.InvariantCulture));
                else if (type == typeof(float)) w.WriteNumberValue((float)v);
                else w.WriteNumberValue(d);
            }
            else if (type == typeof(ulong)) w.WriteNumberValue((ulong)v);
            else if (type.IsPrimitive) w.WriteNumberValue(Convert.ToInt64(v));
            else if (type.IsArray || IsList(type))
            {
                var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                w.WriteStartArray();
                if (v != null) foreach (var x in (IEnumerable)v) WriteValue(w, x, element, depth);
                w.WriteEndArray();
            }
            else WriteObject(w, v, type, depth);
        }

        // ---- reading --------------------------------------------------------------------------

        static object ReadObject(JsonObject node, Type type)
        {
            var obj = New(type);
            foreach (var f in Fields(type))
                if (node.TryGetPropertyValue(f.Name, out var value) && value != null)
                    f.SetValue(obj, ReadValue(value, f.FieldType));
            return obj;
        }

        static object ReadValue(JsonNode node, Type type)
        {
            if (type.IsArray || IsList(type))
            {
                var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = node.AsArray().Select(n => n == null ? (element.IsValueType ? Activator.CreateInstance(element) : null) : ReadValue(n, element)).ToList();
                if (type.IsArray)
                {
                    var arr = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                    return arr;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var x in items) list.Add(x);
                return list;
            }
            if (node is JsonObject o) return ReadObject(o, type);
            var e = node.GetValue<JsonElement>();
            if (type == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (type == typeof(bool)) return e.GetBoolean();
            if (e.ValueKind == JsonValueKind.String)
                return type.IsEnum ? Enum.Parse(type, e.GetString()) : Convert.ChangeType(e.GetString(), type, CultureInfo.InvariantCulture);
            if (type.IsEnum) return Enum.ToObject(type, e.GetInt64());
            if (type == typeof(float)) return (float)e.GetDouble();
            if (type == typeof(double)) return e.GetDouble();
            if (type == typeof(ulong)) return e.GetUInt64();
            return Convert.ChangeType(e.GetInt64(), type, CultureInfo.InvariantCulture);
        }
    }
}
