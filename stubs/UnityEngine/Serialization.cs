// Engine stand-in (Unity is a host that can't be had here): Unity's serialization as far as the game can see
// it. A new component or asset gets Unity's defaults (string fields "", arrays and List<> empty, [Serializable]
// class fields constructed); Instantiate copies the serialized fields and points references to objects inside
// the copied hierarchy at their copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Serializer
	{
		const int MaxDepth = 10;
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Assembly s_Engine = typeof(Object).Assembly;
		static readonly Dictionary<Type, List<FieldInfo>> s_Fields = new Dictionary<Type, List<FieldInfo>>();

		static bool IsEngine(Type t) { return t.Assembly == s_Engine; }
		static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

		// The fields Unity serializes for an object of this type; the engine's own classes keep all they hold.
		static List<FieldInfo> SerializedFields(Type type)
		{
			List<FieldInfo> list;
			if (s_Fields.TryGetValue(type, out list)) return list;
			list = new List<FieldInfo>();
			for (var t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(Fields))
					if (!f.IsInitOnly && !f.IsNotSerialized
						&& (IsEngine(t) || (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType)))
						list.Add(f);
			s_Fields[type] = list;
			return list;
		}

		static bool IsSerializable(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
			return IsList(t) ? IsElement(t.GetGenericArguments()[0]) : IsElement(t);
		}

		static bool IsElement(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
			return IsEngine(t) || !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false);
		}

		// A class or struct that Unity serializes inline, field by field.
		static bool IsInline(Type t, bool engineField)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsArray || IsList(t) || typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
			return engineField ? IsEngine(t) && t.IsClass : !(IsEngine(t) && t.IsValueType);
		}

		internal static void ApplyDefaults(object target) { ApplyDefaults(target, 0); }

		static void ApplyDefaults(object target, int depth)
		{
			foreach (var f in SerializedFields(target.GetType()))
			{
				if (IsEngine(f.DeclaringType)) continue;
				var v = f.GetValue(target);
				var ft = f.FieldType;
				bool inline = IsInline(ft, false) && depth < MaxDepth;
				if (v == null)
				{
					if (ft == typeof(string)) v = "";
					else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
					else if (IsList(ft) || inline) v = Activator.CreateInstance(ft, true);
					else continue;
					f.SetValue(target, v);
				}
				if (inline)
				{
					ApplyDefaults(v, depth + 1);
					if (ft.IsValueType) f.SetValue(target, v);
				}
			}
		}

		// Copies the serialized fields of from into to; map points objects of the copied hierarchy at their copies.
		internal static void CopyFields(object from, object to, Dictionary<Object, Object> map) { CopyFields(from, to, map, 0); }

		static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
		{
			foreach (var f in SerializedFields(from.GetType()))
				f.SetValue(to, Copy(f.GetValue(from), f.FieldType, map, depth, IsEngine(f.DeclaringType)));
		}

		static object Copy(object v, Type type, Dictionary<Object, Object> map, int depth, bool engineField)
		{
			var o = v as Object;
			if (o != null)
			{
				Object mapped;
				return map != null && map.TryGetValue(o, out mapped) ? mapped : v;
			}
			if (type.IsArray)
			{
				var et = type.GetElementType();
				var src = (Array)v;
				if (src == null) return engineField ? null : Array.CreateInstance(et, 0);
				var a = Array.CreateInstance(et, src.Length);
				for (int i = 0; i < src.Length; i++) a.SetValue(Copy(src.GetValue(i), et, map, depth, engineField), i);
				return a;
			}
			if (IsList(type))
			{
				if (v == null) return engineField ? null : Activator.CreateInstance(type);
				var et = type.GetGenericArguments()[0];
				var list = (IList)Activator.CreateInstance(type);
				foreach (var e in (IList)v) list.Add(Copy(e, et, map, depth, engineField));
				return list;
			}
			if (type == typeof(string)) return v ?? (engineField ? null : "");
			if (!IsInline(type, engineField) || depth >= MaxDepth || v == null && engineField) return v;
			// The copy takes the value's runtime type and copies that type's fields, so a base
			// [Serializable] class field holding a subclass comes out as that subclass with its
			// extra fields. Without [SerializeReference], Unity serializes such a field by its
			// declared type and the copy is of the base class.
			var copy = Activator.CreateInstance(v == null ? type : v.GetType(), true);
			if (v != null) CopyFields(v, copy, map, depth + 1);
			else ApplyDefaults(copy, depth + 1);
			return copy;
		}
	}

	// Instantiate: a copy of the whole hierarchy under the original's GameObject.
	internal static class Cloner
	{
		internal static Object Clone(Object original, Transform parent, bool worldSpace, KeyValuePair<Vector3, Quaternion>? pose)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			var root = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (root == null) return original.CloneAsset();

			var map = new Dictionary<Object, Object>();
			var copyRoot = Copy(root, map);
			copyRoot.name = root.name + "(Clone)";

			var t = copyRoot.transform;
			var src = root.transform;
			if (pose.HasValue)
			{
				t.SetParent(parent, false);
				t.position = pose.Value.Key;
				t.rotation = pose.Value.Value;
			}
			else if (parent == null || worldSpace)
			{
				t.SetParent(parent, false);
				t.position = src.position;
				t.rotation = src.rotation;
			}
			else t.SetParent(parent, false);

			foreach (var pair in map)
			{
				var go = pair.Value as GameObject;
				if (go == null) continue;
				go.m_InScene = true;
				EngineHost.s_GameObjects.Add(go);
				foreach (var c in go.m_Components)
					if (c is MonoBehaviour) EngineHost.s_Behaviours.Add((MonoBehaviour)c);
			}
			EngineHost.Sync(copyRoot);
			return map[original];
		}

		// A copy of the whole hierarchy, outside the scene, with references inside it pointed at the copies.
		internal static GameObject Copy(GameObject root, Dictionary<Object, Object> map)
		{
			var copyRoot = CopyTree(root, map);
			foreach (var pair in map)
				if (pair.Key is Component)
					Serializer.CopyFields(pair.Key, pair.Value, map);
			return copyRoot;
		}

		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name, false, src.transform is RectTransform);
			go.m_ActiveSelf = src.m_ActiveSelf;
			go.layer = src.layer;
			go.tag = src.tag;
			map[src] = go;
			go.transform.CopyLocal(src.transform);
			map[src.transform] = go.transform;
			foreach (var c in src.m_Components)
			{
				if (c is Transform || !c.alive) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.m_GameObject = go;
				go.m_Components.Add(copy);
				map[c] = copy;
			}
			foreach (var child in src.transform.m_Children)
			{
				var cc = CopyTree(child.gameObject, map);
				cc.transform.m_Parent = go.transform;
				go.transform.m_Children.Add(cc.transform);
			}
			return go;
		}
	}
}
