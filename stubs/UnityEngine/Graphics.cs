// Engine stand-in (Unity is a host that can't be had here): renderers, materials, meshes, textures, fonts,
// text meshes, particles, lines and animation, as plain components and assets keeping the values set.
// Nothing is drawn; what the game reads back (bounds, particle and clip life) is computed from those values, and
// the events of a playing clip call their functions on time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Renderer bounds come only from a MeshFilter's mesh, a TextMesh's estimated box or a
	/// LineRenderer's points, where Unity measures whatever is drawn; any other renderer, a
	/// TrailRenderer included, gives a zero-size box at its transform's position.
	/// </summary>
	[Serializable]
	public struct Bounds
	{
		Vector3 m_Center, m_Extents;

		public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Extents * 2f; } set { m_Extents = value * 0.5f; } }
		public Vector3 extents { get { return m_Extents; } set { m_Extents = value; } }
		public Vector3 min { get { return m_Center - m_Extents; } }
		public Vector3 max { get { return m_Center + m_Extents; } }

		public void SetMinMax(Vector3 min, Vector3 max) { m_Extents = (max - min) * 0.5f; m_Center = min + m_Extents; }
		public void Encapsulate(Vector3 point) { SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point)); }
		public bool Contains(Vector3 p) { return p.x >= min.x && p.y >= min.y && p.z >= min.z && p.x <= max.x && p.y <= max.y && p.z <= max.z; }

		// The axis-aligned box holding these bounds after the matrix moves them.
		internal Bounds Transformed(Matrix4x4 m)
		{
			var b = new Bounds(m.MultiplyPoint3x4(min), Vector3.zero);
			for (int i = 1; i < 8; i++)
				b.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
			return b;
		}
	}

	public class Shader : Object
	{
		/// <summary>
		/// Every name gives a new shader, where Unity returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		Shader m_Shader;
		Dictionary<string, object> m_Properties = new Dictionary<string, object>();

		Material() { }
		public Material(Shader shader) { m_Shader = shader; }
		public Material(Material source)
		{
			m_Shader = source.m_Shader;
			m_Properties = new Dictionary<string, object>(source.m_Properties);
			name = source.name;
		}

		public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		/// <summary>
		/// A property never set reads as 0, white or null whatever the shader declares, since this
		/// stub keeps no shader defaults; Unity starts a material with its shader's default values.
		/// </summary>
		T Get<T>(string name, T fallback) { object v; return m_Properties.TryGetValue(name, out v) ? (T)v : fallback; }

		public void SetFloat(string name, float value) { m_Properties[name] = value; }
		public float GetFloat(string name) { return Get(name, 0f); }
		public void SetColor(string name, Color value) { m_Properties[name] = value; }
		public Color GetColor(string name) { return Get(name, Color.white); }
		public void SetTexture(string name, Texture value) { m_Properties[name] = value; }
		public Texture GetTexture(string name) { return Get<Texture>(name, null); }

		internal override Object CloneAsset() { return new Material(this) { name = name + "(Clone)" }; }
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }

		// Takes the size from a PNG or JPEG image's header; the pixels are not decoded, as nothing is drawn.
		public bool LoadImage(byte[] data)
		{
			if (data.Length > 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
				height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
				return true;
			}
			for (int i = 2; data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8 && i + 8 < data.Length;)
			{
				if (data[i] != 0xFF) return false;
				byte marker = data[i + 1];
				if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
				{
					height = data[i + 5] << 8 | data[i + 6];
					width = data[i + 7] << 8 | data[i + 8];
					return true;
				}
				i += 2 + (data[i + 2] << 8 | data[i + 3]);
			}
			return false;
		}
	}

	public class Sprite : Object
	{
		public Texture2D associatedAlphaSplitTexture { get; internal set; }
	}

	public class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];

		public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])value.Clone(); RecalculateBounds(); } }
		public int vertexCount { get { return m_Vertices.Length; } }
		public int[] triangles { get; set; } = new int[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Color32[] colors32 { get { return colors.Select(c => (Color32)c).ToArray(); } set { colors = value.Select(c => (Color)c).ToArray(); } }
		public Bounds bounds { get; set; }

		public void RecalculateBounds()
		{
			var b = new Bounds(m_Vertices.Length > 0 ? m_Vertices[0] : Vector3.zero, Vector3.zero);
			foreach (var v in m_Vertices) b.Encapsulate(v);
			bounds = b;
		}

		public void Clear()
		{
			m_Vertices = new Vector3[0];
			triangles = new int[0];
			uv = new Vector2[0];
			colors = new Color[0];
			bounds = default(Bounds);
		}
	}

	public class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
	}

	public class Font : Object
	{
		// The characters the font holds; a dynamic font with no table of its own falls back to the system's fonts.
		[SerializeField] string m_Characters = "";

		public bool HasCharacter(char c) { return m_Characters.Length == 0 || m_Characters.IndexOf(c) >= 0; }
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	[RequireComponent(typeof(MeshRenderer))]
	public class TextMesh : Component
	{
		public string text { get; set; } = "Hello World";
		public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;
		public float characterSize { get; set; } = 1f;
		public int fontSize { get; set; }
		public float lineSpacing { get; set; } = 1f;
		public Color color { get; set; } = Color.white;
		public Font font { get; set; }

		// The text's box in local space: lines of half-square glyphs, fontSize/10 units high (13 when unset).
		internal Bounds LocalBounds()
		{
			// Unlike Unity's real glyph metrics, the box is estimated: the default "Hello World"
			// with fontSize 0 and characterSize 1 gives h = 1.3, a box 7.15 by 1.3 and, anchored
			// UpperLeft, a center at (3.575, -0.65).
			var lines = (text ?? "").Split('\n');
			float h = characterSize * (fontSize == 0 ? 13 : fontSize) / 10f;
			float width = lines.Max(l => l.Length) * h * 0.5f, height = h * (1 + (lines.Length - 1) * lineSpacing);
			int a = (int)anchor;
			float x = a % 3 == 0 ? width / 2f : a % 3 == 1 ? 0f : -width / 2f;
			float y = a / 3 == 0 ? -height / 2f : a / 3 == 1 ? 0f : height / 2f;
			return new Bounds(new Vector3(x, y, 0f), new Vector3(width, height, 0f));
		}
	}

	public class Renderer : Component
	{
		Material[] m_Materials = new Material[0];
		[NonSerialized] bool m_Instanced;

		public bool enabled { get; set; } = true;
		public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set { m_Materials = new[] { value }; m_Instanced = false; }
		}

		// As in Unity, the first read makes the renderer's own copy of its shared material.
		public Material material
		{
			get
			{
				if (!m_Instanced && sharedMaterial != null)
				{
					m_Materials[0] = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
					m_Instanced = true;
				}
				return sharedMaterial;
			}
			set { sharedMaterial = value; m_Instanced = true; }
		}

		public Bounds bounds { get { return WorldBounds(); } }

		internal virtual Bounds WorldBounds()
		{
			var local = LocalBounds();
			return local.HasValue ? local.Value.Transformed(transform.localToWorldMatrix) : new Bounds(transform.position, Vector3.zero);
		}

		Bounds? LocalBounds()
		{
			var filter = GetComponent<MeshFilter>();
			if (filter != null && filter.mesh != null) return filter.mesh.bounds;
			var text = GetComponent<TextMesh>();
			return text != null ? text.LocalBounds() : (Bounds?)null;
		}
	}

	public class MeshRenderer : Renderer { }

	public class TrailRenderer : Renderer { }

	public class LineRenderer : Renderer
	{
		Vector3[] m_Positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };

		public bool useWorldSpace { get; set; } = true;

		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= m_Positions.Length)
			{
				Debug.LogError("LineRenderer.SetPosition index out of bounds!");
				return;
			}
			m_Positions[index] = position;
		}

		internal override Bounds WorldBounds()
		{
			var m = useWorldSpace ? Matrix4x4.identity : transform.localToWorldMatrix;
			var b = new Bounds(m.MultiplyPoint3x4(m_Positions.Length > 0 ? m_Positions[0] : Vector3.zero), Vector3.zero);
			foreach (var p in m_Positions) b.Encapsulate(m.MultiplyPoint3x4(p));
			return b;
		}
	}

	// Particles are counted, not simulated: each lives startLifetime seconds from its emission.
	public class ParticleSystem : Component
	{
		[SerializeField] float m_Duration = 5f;
		[SerializeField] bool m_Looping = true;
		[SerializeField] float m_StartLifetime = 5f;
		[SerializeField] float m_StartSpeed = 5f;
		[SerializeField] float m_RateOverTime = 10f;
		[SerializeField] bool m_PlayOnAwake = true;
		[NonSerialized] float m_PlayStart = float.NaN, m_StopTime = float.NaN, m_LastDeath = float.NegativeInfinity;

		public struct EmissionModule
		{
			readonly ParticleSystem m_System;
			internal EmissionModule(ParticleSystem system) { m_System = system; }
			public float rateOverTimeMultiplier { get { return m_System.m_RateOverTime; } set { m_System.m_RateOverTime = value; } }
		}

		public struct MainModule
		{
			readonly ParticleSystem m_System;
			internal MainModule(ParticleSystem system) { m_System = system; }
			public float startSpeedMultiplier { get { return m_System.m_StartSpeed; } set { m_System.m_StartSpeed = value; } }
		}

		public EmissionModule emission { get { return new EmissionModule(this); } }
		public MainModule main { get { return new MainModule(this); } }

		float EmissionEnd
		{
			get
			{
				if (float.IsNaN(m_PlayStart)) return float.NegativeInfinity;
				float end = m_Looping ? float.PositiveInfinity : m_PlayStart + m_Duration;
				return float.IsNaN(m_StopTime) ? end : Math.Min(end, m_StopTime);
			}
		}

		public bool isPlaying { get { return Time.time < EmissionEnd; } }

		internal override void EngineAwake()
		{
			if (m_PlayOnAwake) Play();
		}

		public void Play() { Play(true); }

		public void Play(bool withChildren)
		{
			if (!isPlaying) { m_PlayStart = Time.time; m_StopTime = float.NaN; }
			if (withChildren) foreach (var c in Children()) c.Play(false);
		}

		public void Stop() { Stop(true); }

		public void Stop(bool withChildren)
		{
			if (isPlaying) m_StopTime = Time.time;
			if (withChildren) foreach (var c in Children()) c.Stop(false);
		}

		/// <summary>
		/// The count matters only in being above zero: a call just pushes back the moment the last
		/// particle dies, where Unity creates count particles.
		/// </summary>
		public void Emit(int count)
		{
			if (count > 0) m_LastDeath = Math.Max(m_LastDeath, Time.time + m_StartLifetime);
		}

		public bool IsAlive() { return IsAlive(true); }

		public bool IsAlive(bool withChildren)
		{
			// Unlike Unity, which checks for live particles, this is a clock estimate: a
			// non-looping system with duration 5 and lifetime 5 played at time 0 stays alive until
			// time 10, and a rate of 0 leaves only Emit to keep it alive.
			if (Time.time < m_LastDeath || m_RateOverTime > 0f && Time.time < EmissionEnd + m_StartLifetime) return true;
			return withChildren && Children().Any(c => c.IsAlive(false));
		}

		IEnumerable<ParticleSystem> Children() { return GetComponentsInChildren<ParticleSystem>(true).Where(c => c != this); }
	}

	public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public class AnimationClip : Object
	{
		[SerializeField] AnimationEvent[] m_Events = new AnimationEvent[0];

		public float length { get; set; }
		public WrapMode wrapMode { get; set; }
		/// <summary>
		/// Returns the clip's own array, so changing an element changes the clip; Unity's getter
		/// hands back a copy that must be assigned back.
		/// </summary>
		public AnimationEvent[] events { get { return m_Events; } set { m_Events = value; } }
	}

	// A call, by name, that a clip makes on its GameObject's behaviours at a time of its own.
	[Serializable]
	public class AnimationEvent
	{
		public float time;
		public string functionName;
	}

	public class AnimationState
	{
		internal AnimationClip m_Clip;
		internal float m_Start = float.NaN;
		internal float m_Fired;

		public string name { get { return m_Clip.name; } }
		public AnimationClip clip { get { return m_Clip; } }
		public float length { get { return m_Clip.length; } }
		public float speed { get; set; } = 1f;
		public bool enabled { get { return !float.IsNaN(m_Start); } }
		public float time { get { return enabled ? (Time.time - m_Start) * speed : 0f; } }

		internal bool playing(WrapMode mode)
		{
			var m = m_Clip.wrapMode == WrapMode.Default ? mode : m_Clip.wrapMode;
			return enabled && (m == WrapMode.Loop || m == WrapMode.PingPong || m == WrapMode.ClampForever || time < length);
		}
	}

	// Legacy animation: clips play for their length (times speed) unless they loop.
	public class Animation : Behaviour, IEnumerable
	{
		[SerializeField] AnimationClip m_Animation;
		[SerializeField] AnimationClip[] m_Animations = new AnimationClip[0];
		[SerializeField] WrapMode m_WrapMode;
		[SerializeField] bool m_PlayAutomatically = true;
		[NonSerialized] List<AnimationState> m_States;
		static readonly List<Animation> s_Playing = new List<Animation>();

		List<AnimationState> States
		{
			get
			{
				if (m_States == null)
					m_States = m_Animations.Concat(new[] { m_Animation }).Where(c => c != null).Distinct().Select(c => new AnimationState { m_Clip = c }).ToList();
				return m_States;
			}
		}

		public AnimationState this[string name] { get { return States.FirstOrDefault(s => s.name == name); } }

		public bool isPlaying { get { return States.Any(s => s.playing(m_WrapMode)); } }

		public bool Play() { return m_Animation != null && Play(m_Animation.name); }

		public bool Play(string animation)
		{
			var state = this[animation];
			if (state == null) return false;
			foreach (var s in States) s.m_Start = float.NaN;
			state.m_Start = Time.time;
			state.m_Fired = -1f;
			if (!s_Playing.Contains(this)) s_Playing.Add(this);
			return true;
		}

		// Each frame: the events of the playing clips whose time has come, sent to the GameObject as Unity sends them.
		internal static void FireEvents()
		{
			s_Playing.RemoveAll(a => !a.alive || !a.States.Any(s => s.enabled));
			foreach (var a in s_Playing.ToArray())
				foreach (var s in a.States.Where(s => s.enabled && a.enabled && a.gameObject.activeInHierarchy).ToList())
				{
					// Events fire once as the clip's time passes them, so a looping clip fires
					// each event only on its first pass, where Unity fires them again each loop; a
					// speed of 2 makes an event at 1 s fire 0.5 s after Play.
					float from = s.m_Fired;
					s.m_Fired = s.time;
					foreach (var e in s.m_Clip.events)
						if (e.time > from && e.time <= s.m_Fired && a.alive)
							a.SendMessage(e.functionName, null, SendMessageOptions.DontRequireReceiver);
				}
		}

		public void Stop() { foreach (var s in States) s.m_Start = float.NaN; }

		public IEnumerator GetEnumerator() { return States.ToList().GetEnumerator(); }

		internal override void EngineAwake()
		{
			if (m_PlayAutomatically) Play();
		}
	}

	public class Animator : Behaviour { }

	// Orthographic cameras covering the whole screen: the screen/world mapping is the real one.
	public class Camera : Behaviour
	{
		float? m_Aspect;

		public float orthographicSize { get; set; } = 5f;
		public int cullingMask { get; set; } = -1;
		public float depth { get; set; }
		public float aspect { get { return m_Aspect ?? (float)Screen.width / Screen.height; } set { m_Aspect = value; } }

		public static Camera[] allCameras
		{
			get { return Object.FindObjectsOfType<Camera>().Where(c => c.enabled).OrderBy(c => c.depth).ToArray(); }
		}

		public static Camera main { get { return allCameras.FirstOrDefault(c => c.CompareTag("MainCamera")); } }

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float x = (position.x / Screen.width * 2f - 1f) * orthographicSize * aspect;
			float y = (position.y / Screen.height * 2f - 1f) * orthographicSize;
			return transform.position + transform.rotation * new Vector3(x, y, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			return new Vector3((local.x / (orthographicSize * aspect) + 1f) / 2f * Screen.width, (local.y / orthographicSize + 1f) / 2f * Screen.height, local.z);
		}
	}

	public class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
	}

	public class CanvasGroup : Component
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}

	// Gizmos are drawn only in the editor: the values set are kept, the lines are not drawn.
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
	}
}
