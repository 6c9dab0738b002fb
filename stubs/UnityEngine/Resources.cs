// Engine stand-in (Unity is a host that can't be had here): Resources, reading the game's data under
// src/Assets/Resources/ (EngineHost.resourcesPath). For a path P (no extension) Load finds, in this order:
//   P.txt/.json/.bytes/.xml/.csv/.yaml/.html/.htm/.fnt   a TextAsset holding the file;
//   P.prefab.json                                        a prefab built from the file (format below);
//   P.asset.json                                         a ScriptableObject built from the file (format below);
// else a blank placeholder: a GameObject (inactive template named after P's last part) carrying the component
// class of that name when it fits the asked type, else the asked type, or a ScriptableObject of that class or the
// asked type, or an empty engine asset (Material, Texture2D, ...). The component and GameObject reference fields
// of a blank are filled with blank children made the same way, to a depth of 3, each child at a place of its own
// beside its siblings (32 units apart along x, a level down 8 along y, then 2 along x) so that blank buttons of one
// popup don't overlap; a field whose name holds "prototype", "prefab" or "template" gets a blank template of its own
// instead of a child, as a prefab would be.
// A missing text asset is null, as in Unity.
//
// Prefab file (JSON): one object for the root GameObject, children alike:
//   { "name": "AlertPopup", "active": true, "layer": 0, "tag": "Untagged",
//     "position": [x, y, z], "rotation": [x, y, z] (Euler degrees), "scale": [x, y, z],
//     "components": [ { "type": "AlertPopup", "enabled": true, "fields": { "wrapLength": 35, ... } } ],
//     (an engine component's serialized values under its property names: { "type": "TextMesh", "fields": { "text": "" } })
//     "children": [ { ... } ] }
// A child may be an instance of another prefab (or blank): { "prefab": "Resources/Path", "name": ..., "position": ... },
// active unless it says otherwise.
// Asset file (JSON): { "type": "CraftingRecipe", "fields": { ... } }.
// Field values follow the field's type: numbers, strings, booleans, enums by name or number, Vector2/3/4, Quaternion
// (x, y, z, w), Rect (x, y, w, h) and Color (r, g, b, a) as arrays of numbers, arrays and List<> as arrays, a
// [Serializable] class as an object of its fields, a reference as { "ref": "Child/Path" } (a GameObject or
// component of the prefab; "" is the root) or { "asset": "Resources/Path" }, or null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		[NonSerialized] byte[] m_Bytes = new byte[0];

		public TextAsset() { }
		internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

		public byte[] bytes { get { return m_Bytes; } }

		public string text
		{
			get
			{
				using (var r = new StreamReader(new MemoryStream(m_Bytes), System.Text.Encoding.UTF8, true)) return r.ReadToEnd();
			}
		}

		public override string ToString() { return text; }
	}

	public static class Resources
	{
		static readonly string[] TextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".yaml", ".html", ".htm", ".fnt" };
		internal static string s_Root;
		internal static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
		static readonly HashSet<Object> s_Blanks = new HashSet<Object>();

		internal static string FindRoot()
		{
			for (var dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
			{
				var candidate = Path.Combine(dir.FullName, "src", "Assets", "Resources");
				if (Directory.Exists(candidate)) return candidate;
			}
			return Path.Combine(Directory.GetCurrentDirectory(), "src", "Assets", "Resources");
		}

		internal static string File(string path) { return Path.Combine(EngineHost.resourcesPath, path.Replace('/', Path.DirectorySeparatorChar)); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			var type = systemTypeInstance ?? typeof(Object);
			Object asset;
			if (!s_Cache.TryGetValue(path, out asset) || !asset)
			{
				asset = LoadFile(path, type);
				if (asset == null) return null;
				s_Cache[path] = asset;
			}
			return Fit(asset, type, path);
		}

		static Object LoadFile(string path, Type type)
		{
			var file = File(path);
			var name = Path.GetFileName(path);
			foreach (var ext in TextExtensions)
				if (System.IO.File.Exists(file + ext) && (type == typeof(Object) || type == typeof(TextAsset)))
					return new TextAsset(System.IO.File.ReadAllBytes(file + ext)) { name = name };
			if (System.IO.File.Exists(file + ".prefab.json")) return DataFile.Prefab(file + ".prefab.json", name, root => s_Cache[path] = root);
			if (System.IO.File.Exists(file + ".asset.json")) return DataFile.Asset(file + ".asset.json", name);
			if (type == typeof(TextAsset)) return null;
			var blank = Blank.Asset(name, type);
			if (blank != null) s_Blanks.Add(blank);
			return blank;
		}

		// The asset as the asked type: a prefab gives its GameObject or the component asked for.
		static Object Fit(Object asset, Type type, string path)
		{
			var go = asset as GameObject;
			if (go == null || type.IsInstanceOfType(go)) return type.IsInstanceOfType(asset) ? asset : null;
			if (!typeof(Component).IsAssignableFrom(type)) return null;
			var c = go.GetComponent(type);
			if (c == null && s_Blanks.Contains(go))
			{
				var concrete = Blank.Concrete(type);
				if (concrete != null) c = Blank.Add(go, concrete, 0);
			}
			return c;
		}

		public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			var found = new List<Object>();
			var dir = File(path);
			if (!Directory.Exists(dir)) return found.ToArray();
			var root = EngineHost.resourcesPath;
			var names = new SortedSet<string>(StringComparer.Ordinal);
			foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
			{
				var rel = Path.GetRelativePath(root, f).Replace(Path.DirectorySeparatorChar, '/');
				foreach (var ext in new[] { ".prefab.json", ".asset.json" }.Concat(TextExtensions))
					if (rel.EndsWith(ext, StringComparison.OrdinalIgnoreCase)) { names.Add(rel.Substring(0, rel.Length - ext.Length)); break; }
			}
			foreach (var n in names)
			{
				var asset = Load(n, systemTypeInstance);
				if (asset != null) found.Add(asset);
			}
			return found.ToArray();
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			GC.Collect();
			return new AsyncOperation { isDone = true };
		}
	}

	// Blank placeholders for assets that have no data file, and blank children for reference fields.
	internal static class Blank
	{
		const int MaxDepth = 3;
		static readonly Dictionary<string, List<Type>> s_ByName = new Dictionary<string, List<Type>>();
		static readonly Dictionary<Type, Type> s_Concrete = new Dictionary<Type, Type>();
		static int s_Assemblies;

		static IEnumerable<Type> AllTypes()
		{
			foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = a.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				foreach (var t in types) yield return t;
			}
		}

		static List<Type> Named(string name)
		{
			int count = AppDomain.CurrentDomain.GetAssemblies().Length;
			if (count != s_Assemblies)
			{
				s_Assemblies = count;
				s_ByName.Clear();
				foreach (var t in AllTypes())
				{
					List<Type> list;
					if (!s_ByName.TryGetValue(t.Name, out list)) s_ByName[t.Name] = list = new List<Type>();
					list.Add(t);
				}
			}
			List<Type> found;
			return s_ByName.TryGetValue(name, out found) ? found : new List<Type>();
		}

		// An engine object's class first: a short name such as Node also names nested classes of the libraries.
		internal static Type Resolve(string name) { return Type.GetType(name) ?? Named(name).Concat(AllTypes().Where(t => t.FullName == name)).OrderBy(t => typeof(Object).IsAssignableFrom(t) ? 0 : 1).FirstOrDefault(); }

		// The type itself when it can be made, else its nearest subclass that can (by name on a tie).
		internal static Type Concrete(Type t)
		{
			if (!t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters) return t;
			Type found;
			if (!s_Concrete.TryGetValue(t, out found))
				s_Concrete[t] = found = AllTypes().Where(s => t.IsAssignableFrom(s) && !s.IsAbstract && !s.IsInterface && !s.ContainsGenericParameters)
					.OrderBy(s => Distance(s, t)).ThenBy(s => s.Name, StringComparer.Ordinal).FirstOrDefault();
			return found;
		}

		static int Distance(Type s, Type t)
		{
			int d = 0;
			for (var b = s; b != null && b != t; b = b.BaseType) d++;
			return d;
		}

		// The class of that name in the family (and of the asked type, if any) that can be made.
		static Type ByName(string name, Type family, Type asked)
		{
			return Named(name).FirstOrDefault(t => family.IsAssignableFrom(t) && (asked == null || asked.IsAssignableFrom(t)) && !t.IsAbstract && !t.ContainsGenericParameters);
		}

		internal static Object Asset(string name, Type type)
		{
			bool component = typeof(Component).IsAssignableFrom(type);
			var scriptable = type == typeof(Object) ? ByName(name, typeof(ScriptableObject), null) : null;
			if (scriptable == null && (component || type == typeof(Object) || type == typeof(GameObject)))
			{
				var carried = ByName(name, typeof(Component), component ? type : null) ?? (component ? Concrete(type) : null);
				if (carried == null && component) return null;
				var go = new GameObject(name, false);
				go.m_ActiveSelf = false;
				if (carried != null) Add(go, carried, 0);
				return go;
			}
			var assetType = scriptable ?? ByName(name, typeof(ScriptableObject), type) ?? Concrete(type);
			if (assetType == null) return null;
			var asset = typeof(ScriptableObject).IsAssignableFrom(assetType)
				? ScriptableObject.CreateInstance(assetType)
				: (Object)Activator.CreateInstance(assetType, true);
			asset.name = name;
			Fill(asset, null, 0);
			return asset;
		}

		internal static Component Add(GameObject go, Type type, int depth)
		{
			var c = go.AddComponent(type);
			foreach (var other in go.m_Components.ToArray()) Fill(other, go, depth);
			return c;
		}

		// Fills the empty component and GameObject reference fields of target (on owner, or an asset if null).
		internal static void Fill(object target, GameObject owner, int depth)
		{
			foreach (var f in GameFields(target.GetType()))
			{
				if (f.GetValue(target) != null) continue;
				var ft = f.FieldType;
				if (ft != typeof(GameObject) && !typeof(Component).IsAssignableFrom(ft)) continue;
				var concrete = ft == typeof(GameObject) || ft == typeof(Transform) ? null : Concrete(ft);
				if (ft != typeof(GameObject) && ft != typeof(Transform) && concrete == null) continue;
				var lower = f.Name.ToLowerInvariant();
				bool template = owner == null || lower.Contains("prototype") || lower.Contains("prefab") || lower.Contains("template");
				if (depth >= MaxDepth) continue;
				var child = new GameObject(f.Name, !template && owner.m_InScene, ft == typeof(RectTransform) || !template && owner.transform is RectTransform);
				if (!template)
				{
					float step = 32 >> 2 * depth, at = (owner.transform.childCount + 1) * step;
					child.transform.SetParent(owner.transform, false);
					child.transform.localPosition = depth % 2 == 0 ? new Vector3(at, 0, 0) : new Vector3(0, at, 0);
				}
				if (concrete != null) Add(child, concrete, depth + 1);
				f.SetValue(target, ft == typeof(GameObject) ? (object)child : child.GetComponent(ft));
			}
		}

		static IEnumerable<FieldInfo> GameFields(Type type)
		{
			for (var t = type; t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
						yield return f;
		}

		// A scene of the scene table made from its root class: a GameObject named after the scene carrying it, laid
		// out by the prefab data file Scenes/<scene> when there is one, the reference fields of its components that
		// nothing set filled blank before Awake, and the scene's Main Camera.
		internal static void SceneRoot(string scene, Type root)
		{
			var camera = new GameObject("Main Camera", typeof(Camera));
			camera.tag = "MainCamera";
			var file = Resources.File("Scenes/" + scene) + ".prefab.json";
			GameObject go;
			if (File.Exists(file))
			{
				var layout = DataFile.Prefab(file, scene);
				layout.m_ActiveSelf = false;
				go = Object.Instantiate(layout);
				go.name = scene;
			}
			else
			{
				go = new GameObject(scene);
				go.SetActive(false);
			}
			if (go.GetComponent(root) == null) go.AddComponent(root);
			foreach (var c in go.m_Components.ToArray()) Fill(c, go, 0);
			go.SetActive(true);
		}
	}
}
