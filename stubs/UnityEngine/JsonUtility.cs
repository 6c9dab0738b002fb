// Engine stand-in (Unity is a host that can't be had here): JsonUtility, writing and reading the fields Unity
// serializes (public or [SerializeField]) of a plain object as JSON, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;

namespace UnityEngine
{
	public static class JsonUtility
	{
		static IEnumerable<FieldInfo> Fields(Type type)
		{
			// GetFields does not return private fields declared on a base class, so an inherited
			// private [SerializeField] field is neither written nor read here, unlike Unity, which
			// serializes it; a Dictionary field is also written here as an empty object, where
			// Unity leaves it out.
			return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.Where(f => !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)));
		}

		static JsonNode Write(object v)
		{
			if (v == null) return null;
			var t = v.GetType();
			if (v is string) return JsonValue.Create((string)v);
			if (v is bool) return JsonValue.Create((bool)v);
			if (t.IsEnum) return JsonValue.Create(Convert.ToInt64(v));
			if (v is float || v is double) return JsonValue.Create(Convert.ToDouble(v));
			if (t.IsPrimitive) return JsonValue.Create(Convert.ToInt64(v));
			if (v is IList)
			{
				var a = new JsonArray();
				foreach (var e in (IList)v) a.Add(Write(e));
				return a;
			}
			var o = new JsonObject();
			foreach (var f in Fields(t)) o[f.Name] = Write(f.GetValue(v));
			return o;
		}

		static object Read(JsonNode n, Type t)
		{
			if (n == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t == typeof(string)) return n.GetValue<string>();
			if (t == typeof(bool)) return n.GetValue<bool>();
			if (t.IsEnum) return Enum.ToObject(t, n.GetValue<long>());
			if (t.IsPrimitive) return Convert.ChangeType(n.GetValue<double>(), t, CultureInfo.InvariantCulture);
			if (t.IsArray)
			{
				var items = n.AsArray().Select(e => Read(e, t.GetElementType())).ToArray();
				var a = Array.CreateInstance(t.GetElementType(), items.Length);
				for (int i = 0; i < items.Length; i++) a.SetValue(items[i], i);
				return a;
			}
			if (typeof(IList).IsAssignableFrom(t) && t.IsGenericType)
			{
				var list = (IList)Activator.CreateInstance(t);
				foreach (var e in n.AsArray()) list.Add(Read(e, t.GetGenericArguments()[0]));
				return list;
			}
			var obj = Activator.CreateInstance(t, true);
			Fill(n.AsObject(), obj);
			return obj;
		}

		static void Fill(JsonObject o, object target)
		{
			foreach (var f in Fields(target.GetType()))
			{
				JsonNode n;
				if (o.TryGetPropertyValue(f.Name, out n)) f.SetValue(target, Read(n, f.FieldType));
			}
		}

		public static string ToJson(object obj) { return obj == null ? "" : Write(obj).ToJsonString(); }

		public static T FromJson<T>(string json) { return (T)Read(JsonNode.Parse(json), typeof(T)); }
	}
}
