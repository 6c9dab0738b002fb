// Engine stand-in (Unity is a host that can't be had here): uGUI. Events (with the calls their prefab lays out,
// m_PersistentCalls, before those added at run time), the event system with its input module
// (a press and release on the same graphic clicks it, from the Input the host feeds), the graphic raycaster
// (which graphics' rectangles hold the pointer), the layout groups (their children in a column or a row) and the UI
// components keeping the values set. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	// A call laid out with the event in its prefab: the public method of that name of a component of the target
	// object, given the event's argument when it takes one.
	[Serializable]
	public class PersistentCall
	{
		public Object m_Target;
		public string m_MethodName;

		internal void Invoke(object[] args)
		{
			if (!m_Target) return;
			var go = m_Target as GameObject ?? ((Component)m_Target).gameObject;
			var target = go.GetComponents<Component>().First(c => Method(c, args) != null);
			Method(target, args).Invoke(target, args);
		}

		System.Reflection.MethodInfo Method(Component c, object[] args)
		{
			return c.GetType().GetMethods().FirstOrDefault(m => m.Name == m_MethodName && m.GetParameters().Length == args.Length);
		}
	}

	[Serializable]
	public class UnityEvent
	{
		public List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
		[NonSerialized] readonly List<UnityAction> m_Calls = new List<UnityAction>();

		public void AddListener(UnityAction call) { m_Calls.Add(call); }
		public void RemoveListener(UnityAction call) { m_Calls.Remove(call); }
		public void RemoveAllListeners() { m_Calls.Clear(); }

		public void Invoke()
		{
			foreach (var p in m_PersistentCalls) p.Invoke(new object[0]);
			foreach (var c in m_Calls.ToArray()) c();
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0>
	{
		public List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
		[NonSerialized] readonly List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) { m_Calls.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { m_Calls.Remove(call); }
		public void RemoveAllListeners() { m_Calls.Clear(); }

		public void Invoke(T0 arg0)
		{
			foreach (var p in m_PersistentCalls) p.Invoke(new object[] { arg0 });
			foreach (var c in m_Calls.ToArray()) c(arg0);
		}
	}
}

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public class UIBehaviour : MonoBehaviour { }

	public class PointerEventData
	{
		public PointerEventData(EventSystem eventSystem) { }

		public Vector2 position { get; set; }
		public GameObject pointerPress { get; set; }
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
		public BaseRaycaster module { get; set; }
		public int depth { get; set; }
		public Vector2 screenPosition { get; set; }
	}

	public abstract class BaseRaycaster : UIBehaviour
	{
		public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
	}

	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> s_Systems = new List<EventSystem>();

		public static EventSystem current { get { return s_Systems.Count > 0 ? s_Systems[0] : null; } }

		public GameObject currentSelectedGameObject { get; private set; }

		// The input field that loses the selection ends its edit.
		public void SetSelectedGameObject(GameObject selected)
		{
			var previous = currentSelectedGameObject;
			currentSelectedGameObject = selected;
			// Unity also sends deselect and select events to the old and new objects, while this
			// stub sends none.
			var field = previous == null || previous == selected ? null : previous.GetComponent<UI.InputField>();
			if (field != null) field.DeactivateInputField();
		}

		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			foreach (var r in FindObjectsOfType<BaseRaycaster>())
				if (r.isActiveAndEnabled) r.Raycast(eventData, raycastResults);
			// Results are ordered by depth alone across all raycasters; Unity's comparer first
			// weighs each raycaster's camera depth, sort order and sorting layer.
			raycastResults.Sort((a, b) => b.depth.CompareTo(a.depth));
		}

		void OnEnable() { s_Systems.Add(this); }
		void OnDisable() { s_Systems.Remove(this); }

		void Update()
		{
			var module = GetComponent<StandaloneInputModule>();
			if (module != null && module.isActiveAndEnabled && current == this) module.Process(this);
		}
	}

	// One pointer: the first touch, else the left mouse button.
	public class StandaloneInputModule : UIBehaviour
	{
		[NonSerialized] PointerEventData m_Pointer;

		public bool forceModuleActive { get; set; }

		static GameObject Target(EventSystem system, PointerEventData data)
		{
			var hits = new List<RaycastResult>();
			system.RaycastAll(data, hits);
			return hits.Count == 0 ? null : hits[0].gameObject;
		}

		static T Handler<T>(GameObject go) where T : class
		{
			for (var t = go == null ? null : go.transform; t != null; t = t.parent)
				foreach (var c in t.GetComponents<Component>())
					if (c is T && (!(c is Behaviour) || ((Behaviour)c).isActiveAndEnabled)) return c as T;
			return null;
		}

		internal void Process(EventSystem system)
		{
			bool touch = Input.touchCount > 0;
			var position = touch ? Input.GetTouch(0).position : (Vector2)Input.mousePosition;
			bool pressed = touch ? Input.GetTouch(0).phase == TouchPhase.Began : Input.GetMouseButtonDown(0);
			// A touch in the Canceled phase never counts as a release here, while Unity's module
			// treats Canceled like Ended.
			bool released = touch ? Input.GetTouch(0).phase == TouchPhase.Ended : Input.GetMouseButtonUp(0);
			if (pressed)
			{
				m_Pointer = new PointerEventData(system) { position = position };
				var target = Target(system, m_Pointer);
				var handler = Handler<IPointerClickHandler>(target) as Component;
				m_Pointer.pointerPress = handler == null ? null : handler.gameObject;
				var selectable = Handler<UI.Selectable>(target);
				system.SetSelectedGameObject(selectable == null ? null : selectable.gameObject);
			}
			if (released && m_Pointer != null)
			{
				m_Pointer.position = position;
				var handler = Handler<IPointerClickHandler>(Target(system, m_Pointer)) as Component;
				if (handler != null && handler.gameObject == m_Pointer.pointerPress) ((IPointerClickHandler)handler).OnPointerClick(m_Pointer);
				m_Pointer = null;
			}
		}
	}
}

namespace UnityEngine.UI
{
	public class Graphic : UIBehaviour
	{
		public Color color { get; set; } = Color.white;
		public bool raycastTarget { get; set; } = true;
	}

	public class Text : Graphic
	{
		public string text { get; set; } = "";
		public Font font { get; set; }
		public int fontSize { get; set; } = 14;
		public FontStyle fontStyle { get; set; }
		public float lineSpacing { get; set; } = 1f;
	}

	public class Image : Graphic
	{
	}

	[Serializable]
	public struct ColorBlock
	{
		public Color normalColor { get; set; }
		public Color highlightedColor { get; set; }
		public Color pressedColor { get; set; }
		public Color disabledColor { get; set; }
		public float colorMultiplier { get; set; }
		public float fadeDuration { get; set; }

		public static ColorBlock defaultColorBlock
		{
			get
			{
				return new ColorBlock
				{
					normalColor = new Color32(255, 255, 255, 255),
					highlightedColor = new Color32(245, 245, 245, 255),
					pressedColor = new Color32(200, 200, 200, 255),
					disabledColor = new Color32(200, 200, 200, 128),
					colorMultiplier = 1f,
					fadeDuration = 0.1f,
				};
			}
		}
	}

	public class Selectable : UIBehaviour
	{
		static readonly List<Selectable> s_List = new List<Selectable>();

		public bool interactable { get; set; } = true;
		public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;

		public bool IsInteractable()
		{
			if (!interactable) return false;
			for (var t = transform; t != null; t = t.parent)
			{
				var group = t.GetComponent<CanvasGroup>();
				if (group != null && (!group.interactable || group.ignoreParentGroups)) return group.interactable;
			}
			return true;
		}

		public virtual void Select()
		{
			if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
		}

		public Selectable FindSelectableOnUp() { return FindSelectable(Vector3.up); }
		public Selectable FindSelectableOnDown() { return FindSelectable(-Vector3.up); }

		static Vector3 Center(Transform t)
		{
			var rt = t as RectTransform;
			return t.TransformPoint(rt == null ? Vector2.zero : rt.rect.center);
		}

		// Unity's automatic navigation: the selectable ahead in that direction, nearest and most in line.
		public Selectable FindSelectable(Vector3 dir)
		{
			// The direction is turned by this transform's rotation, so it is taken as local;
			// Unity's FindSelectable takes a world direction, and its FindSelectableOnUp and Down
			// do the turning.
			dir = (transform.rotation * dir).normalized;
			var rt = transform as RectTransform;
			var local = Quaternion.Inverse(transform.rotation) * dir;
			var edge = Vector2.zero;
			if (rt != null)
			{
				var d = (Vector2)local / Mathf.Max(Mathf.Abs(local.x), Mathf.Abs(local.y));
				edge = rt.rect.center + Vector2.Scale(rt.rect.size, d * 0.5f);
			}
			var pos = transform.TransformPoint(edge);
			Selectable best = null;
			float bestScore = float.NegativeInfinity;
			foreach (var sel in s_List)
			{
				if (sel == this || !sel.IsInteractable()) continue;
				var v = Center(sel.transform) - pos;
				float dot = Vector3.Dot(dir, v);
				if (dot <= 0f) continue;
				float score = dot / v.sqrMagnitude;
				if (score > bestScore) { bestScore = score; best = sel; }
			}
			return best;
		}

		protected virtual void OnEnable() { s_List.Add(this); }
		protected virtual void OnDisable() { s_List.Remove(this); }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : Events.UnityEvent { }

		public ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (isActiveAndEnabled && IsInteractable()) onClick.Invoke();
		}
	}

	public class InputField : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class OnChangeEvent : Events.UnityEvent<string> { }
		[Serializable]
		public class SubmitEvent : Events.UnityEvent<string> { }

		string m_Text = "";
		public OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		public SubmitEvent m_OnEndEdit = new SubmitEvent();

		public Text textComponent { get; set; }
		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public bool isFocused { get; private set; }

		public string text
		{
			get { return m_Text; }
			set
			{
				if (m_Text == (value ?? "")) return;
				m_Text = value ?? "";
				if (textComponent != null) textComponent.text = m_Text;
				onValueChanged.Invoke(m_Text);
			}
		}

		public void ActivateInputField()
		{
			if (!isActiveAndEnabled || !IsInteractable()) return;
			// Focus is taken at once here, while Unity's InputField only flags the activation and
			// takes focus in its next LateUpdate.
			isFocused = true;
			if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
		}

		// Ends the edit that ActivateInputField began: the end-edit event gets the text.
		public void DeactivateInputField()
		{
			if (!isFocused) return;
			isFocused = false;
			m_OnEndEdit.Invoke(m_Text);
		}

		public virtual void OnPointerClick(PointerEventData eventData) { ActivateInputField(); }

		protected override void OnDisable()
		{
			isFocused = false;
			base.OnDisable();
		}
	}

	public class ScrollRect : UIBehaviour
	{
		public RectTransform content { get; set; }
		public RectTransform viewport { get; set; }

		// 0 at the bottom, 1 at the top: where the content stands in its scroll range.
		public float verticalNormalizedPosition
		{
			get
			{
				float hidden = Hidden();
				return hidden <= 0f ? 0f : 1f - content.anchoredPosition.y / hidden;
			}
			set
			{
				float hidden = Hidden();
				if (content == null) return;
				var p = content.anchoredPosition;
				p.y = hidden <= 0f ? 0f : (1f - value) * hidden;
				content.anchoredPosition = p;
			}
		}

		float Hidden()
		{
			if (content == null) return 0f;
			var view = viewport != null ? viewport : transform as RectTransform;
			return content.rect.height - (view == null ? 0f : view.rect.height);
		}
	}

	public class LayoutElement : UIBehaviour
	{
		public float minHeight { get; set; } = -1f;
	}

	// Lays its active children out from its top down (vertical) or from its left on (horizontal), spacing apart, each as
	// tall or as wide as its rectangle, or its LayoutElement's minimum height, as the layout does before a frame is drawn.
	public abstract class HorizontalOrVerticalLayoutGroup : UIBehaviour
	{
		protected abstract bool vertical { get; }

		public float spacing { get; set; }

		/// <summary>
		/// Children are placed on every LateUpdate and never resized; Unity's layout groups also
		/// apply padding and child alignment, can size the children, and rebuild only when marked
		/// dirty.
		/// </summary>
		void LateUpdate()
		{
			float at = 0f;
			foreach (Transform child in transform)
			{
				var rt = child as RectTransform;
				if (rt == null || !child.gameObject.activeSelf) continue;
				var element = child.GetComponent<LayoutElement>();
				float size = vertical ? Mathf.Max(rt.sizeDelta.y, element == null ? 0f : element.minHeight) : rt.sizeDelta.x;
				var p = rt.anchoredPosition;
				if (vertical) p.y = at - (1f - rt.pivot.y) * size;
				else p.x = at + rt.pivot.x * size;
				rt.anchoredPosition = p;
				at += vertical ? -(size + spacing) : size + spacing;
			}
		}
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		protected override bool vertical { get { return true; } }
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		protected override bool vertical { get { return false; } }
	}

	// Which graphics under this canvas hold the pointer in their rectangle, the last drawn first.
	public class GraphicRaycaster : BaseRaycaster
	{
		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			var canvas = GetComponent<Canvas>();
			var cam = canvas != null ? canvas.worldCamera : null;
			Vector3 point = cam != null ? cam.ScreenToWorldPoint(eventData.position) : (Vector3)eventData.position;
			var graphics = GetComponentsInChildren<Graphic>();
			for (int i = 0; i < graphics.Length; i++)
			{
				var g = graphics[i];
				var rt = g.transform as RectTransform;
				if (!g.raycastTarget || !g.isActiveAndEnabled || rt == null) continue;
				// Only the rectangle is tested here; Unity's raycaster also lets canvas groups
				// that don't block raycasts, and raycast filters such as masks, turn a hit away.
				if (rt.rect.Contains(rt.InverseTransformPoint(point)))
					resultAppendList.Add(new RaycastResult { gameObject = g.gameObject, module = this, depth = i, screenPosition = eventData.position });
			}
		}
	}
}
