// Engine stand-in (Unity is a host that can't be had here): renderers, materials, meshes, textures, fonts,
// text meshes, particles, lines, animation and cameras, as plain components and assets keeping the values
// set. Nothing is drawn; what the game reads back (camera math, particle life) is computed as Unity does.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component { }
	public class MeshRenderer : Renderer { }
	public class LineRenderer : Renderer { }
	public class TrailRenderer : Renderer { }
	public class MeshFilter : Component { }
	public class Material : Object { }
	public class Shader : Object { }
	public class Texture : Object { }
	public class Texture2D : Texture { public Texture2D(int width, int height) { } public bool LoadImage(byte[] data) { return true; } }
	public class Sprite : Object { }
	public class Mesh : Object { }
	public class Font : Object { }
	public class TextMesh : Component { }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public class ParticleSystem : Component { }
	public class Animation : Behaviour { }
	public class AnimationState { }
	public class Animator : Behaviour { }
	public class Camera : Behaviour { }
	public class Canvas : Behaviour { }
	public class CanvasGroup : Component { }
	public static class Gizmos { }
	public static class JsonUtility { }
}
namespace UnityEngine.Rendering { public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly } }
namespace UnityEngine.Events { public class UnityEvent<T0> { } }
namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour { }
	public class EventSystem : UIBehaviour { }
	public class PointerEventData { }
	public struct RaycastResult { }
	public class StandaloneInputModule : UIBehaviour { }
	public abstract class BaseRaycaster : UIBehaviour { }
}
namespace UnityEngine.UI
{
	public class Graphic : UnityEngine.EventSystems.UIBehaviour { }
	public class Text : Graphic { }
	public class Image : Graphic { }
	public class Selectable : UnityEngine.EventSystems.UIBehaviour { }
	public class Button : Selectable { }
	public class InputField : Selectable { }
	public class ScrollRect : UnityEngine.EventSystems.UIBehaviour { }
	public class LayoutElement : UnityEngine.EventSystems.UIBehaviour { }
	public class GraphicRaycaster : UnityEngine.EventSystems.BaseRaycaster { }
}
