// Engine stand-in (Unity is a host that can't be had here): builds prefabs and ScriptableObjects from the
// JSON data files under the Resources folder; Resources.cs describes the format.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	internal static class DataFile
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		static JsonElement Read(string file)
		{
			using (var doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
				return doc.RootElement.Clone();
		}

		// built gets the prefab before its fields are set, so that prefabs may refer to each other.
		internal static GameObject Prefab(string file, string name, Action<GameObject> built = null)
		{
			var fields = new List<KeyValuePair<Component, JsonElement>>();
			var root = Build(Read(file), name, fields);
			if (built != null) built(root);
			foreach (var f in fields) SetFields(f.Key, f.Value, root);
			return root;
		}

		internal static Object Asset(string file, string name)
		{
			var json = Read(file);
			var type = Type(json.GetProperty("type").GetString());
			var asset = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : (Object)Activator.CreateInstance(type, true);
			asset.name = name;
			JsonElement fields;
			if (json.TryGetProperty("fields", out fields)) SetFields(asset, fields, null);
			return asset;
		}

		static Type Type(string name)
		{
			var t = Blank.Resolve(name);
			if (t == null) throw new InvalidDataException("No class named " + name);
			return t;
		}

		static GameObject Build(JsonElement json, string defaultName, List<KeyValuePair<Component, JsonElement>> fields)
		{
			JsonElement v;
			GameObject go;
			if (json.TryGetProperty("prefab", out v))
			{
				go = Cloner.Copy(Resources.Load<GameObject>(v.GetString()), new Dictionary<Object, Object>());
				go.m_ActiveSelf = true;
				if (json.TryGetProperty("name", out v)) go.name = v.GetString();
			}
			else
				go = new GameObject(json.TryGetProperty("name", out v) ? v.GetString() : defaultName, false);
			if (json.TryGetProperty("active", out v)) go.m_ActiveSelf = v.GetBoolean();
			if (json.TryGetProperty("layer", out v)) go.layer = v.GetInt32();
			if (json.TryGetProperty("tag", out v)) go.tag = v.GetString();
			if (json.TryGetProperty("position", out v)) go.transform.localPosition = (Vector3)Value(v, typeof(Vector3), null);
			if (json.TryGetProperty("rotation", out v)) go.transform.localRotation = Quaternion.Euler((Vector3)Value(v, typeof(Vector3), null));
			if (json.TryGetProperty("scale", out v)) go.transform.localScale = (Vector3)Value(v, typeof(Vector3), null);
			if (json.TryGetProperty("children", out v))
				foreach (var c in v.EnumerateArray())
					Build(c, "GameObject", fields).transform.SetParent(go.transform, false);
			if (json.TryGetProperty("components", out v))
				foreach (var c in v.EnumerateArray())
				{
					var type = Type(c.GetProperty("type").GetString());
					var comp = go.GetComponent(type) ?? go.AddComponent(type);
					JsonElement e;
					if (c.TryGetProperty("enabled", out e) && comp is Behaviour) ((Behaviour)comp).enabled = e.GetBoolean();
					if (c.TryGetProperty("fields", out e)) fields.Add(new KeyValuePair<Component, JsonElement>(comp, e));
				}
			return go;
		}

		// root: the prefab whose objects { "ref": path } names (null in an asset file).
		static void SetFields(object target, JsonElement fields, GameObject root)
		{
			foreach (var p in fields.EnumerateObject())
			{
				FieldInfo f = null;
				for (var t = target.GetType(); t != null && f == null; t = t.BaseType)
					f = t.GetField(p.Name, Fields | BindingFlags.DeclaredOnly);
				var property = f == null && target.GetType().Assembly == typeof(Object).Assembly ? target.GetType().GetProperty(p.Name) : null;
				if (property != null && property.CanWrite)
					property.SetValue(target, Value(p.Value, property.PropertyType, root));
				else if (f == null) throw new InvalidDataException("No field " + p.Name + " in " + target.GetType().Name);
				else f.SetValue(target, Value(p.Value, f.FieldType, root));
			}
		}

		static object Find(GameObject root, string path, Type type)
		{
			if (root == null) throw new InvalidDataException("A reference to " + path + " outside a prefab");
			var t = path == "" ? root.transform : root.transform.Find(path);
			if (t == null) throw new InvalidDataException("No child " + path + " in prefab " + root.name);
			return type == typeof(GameObject) ? (object)t.gameObject : t.GetComponent(type);
		}

		static float F(JsonElement a, int i) { return a.GetArrayLength() > i ? a[i].GetSingle() : 0f; }

		static object Value(JsonElement v, Type type, GameObject root)
		{
			if (v.ValueKind == JsonValueKind.Null) return null;
			if (type == typeof(string)) return v.GetString();
			if (type == typeof(bool)) return v.GetBoolean();
			if (type.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString()) : Enum.ToObject(type, v.GetInt64());
			if (type.IsPrimitive) return Convert.ChangeType(v.GetDouble(), type, CultureInfo.InvariantCulture);
			if (type == typeof(Vector2)) return new Vector2(F(v, 0), F(v, 1));
			if (type == typeof(Vector3)) return new Vector3(F(v, 0), F(v, 1), F(v, 2));
			if (type == typeof(Vector4)) return new Vector4(F(v, 0), F(v, 1), F(v, 2), F(v, 3));
			if (type == typeof(Quaternion)) return new Quaternion(F(v, 0), F(v, 1), F(v, 2), F(v, 3));
			if (type == typeof(Rect)) return new Rect(F(v, 0), F(v, 1), F(v, 2), F(v, 3));
			if (type == typeof(Color)) return new Color(F(v, 0), F(v, 1), F(v, 2), v.GetArrayLength() > 3 ? F(v, 3) : 1f);
			if (type == typeof(Color32)) return (Color32)new Color(F(v, 0) / 255f, F(v, 1) / 255f, F(v, 2) / 255f, v.GetArrayLength() > 3 ? F(v, 3) / 255f : 1f);
			JsonElement r;
			if (typeof(Object).IsAssignableFrom(type))
				return v.TryGetProperty("ref", out r) ? Find(root, r.GetString(), type) : Resources.Load(v.GetProperty("asset").GetString(), type);
			if (type.IsArray)
			{
				var items = v.EnumerateArray().Select(e => Value(e, type.GetElementType(), root)).ToArray();
				var a = Array.CreateInstance(type.GetElementType(), items.Length);
				for (int i = 0; i < items.Length; i++) a.SetValue(items[i], i);
				return a;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (var e in v.EnumerateArray()) list.Add(Value(e, type.GetGenericArguments()[0], root));
				return list;
			}
			var obj = Activator.CreateInstance(type, true);
			Serializer.ApplyDefaults(obj);
			SetFields(obj, v, root);
			return obj;
		}
	}
}
