/*
 * Stand-in for the Unity engine, which can't be had here: only the types and members that the
 * plug-in and the example host call. Nothing is drawn. RectTransform lays itself out for real with
 * scale 1 and no rotation; one with no RectTransform parent spans the screen, so world units are
 * screen pixels. Messages (Awake, Update, OnDisable, OnDestroy) are sent by name, and the host sets
 * the frame number, the mouse position and the key pressed this frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        /// <summary>
        /// Destroys at once rather than at the end of the frame: sends OnDisable and OnDestroy, then
        /// detaches the object from its parent.
        /// </summary>
        public static void Destroy(Object target)
        {
            var go = (GameObject)target;
            if (go.activeInHierarchy) go.Broadcast("OnDisable");
            foreach (var behaviour in go.GetComponentsInChildren<MonoBehaviour>(true)) GameObject.Send(behaviour, "OnDestroy");
            go.transform.SetParent(null, false);
        }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = Attach(types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (var type in types.Where(type => type != typeof(RectTransform))) Add(type);
        }
        public T AddComponent<T>() where T : Component => (T)Add(typeof(T));
        private Component Add(Type type) { var component = Attach((Component)Activator.CreateInstance(type)); Send(component, "Awake"); return component; }
        private T Attach<T>(T component) where T : Component { component.gameObject = this; components.Add(component); return component; }
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        /// <summary>
        /// This object's components, then its children's, depth first in sibling order.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return new T[0];
            return components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }
        /// <summary>
        /// Deactivating an object that was active sends OnDisable to it and its active children.
        /// </summary>
        public void SetActive(bool value) { if (!value && activeInHierarchy) Broadcast("OnDisable"); activeSelf = value; }
        internal void Broadcast(string message) { foreach (var behaviour in GetComponentsInChildren<MonoBehaviour>()) Send(behaviour, message); }
        public void SendMessage(string message) { foreach (var component in components.ToArray()) Send(component, message); }
        internal static void Send(Component component, string message) =>
            component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(component, null);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }
    public class Behaviour : Component { public bool enabled = true; }
    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        /// <summary>
        /// Layout is always relative to the parent, so worldPositionStays changes nothing.
        /// </summary>
        public void SetParent(Transform value, bool worldPositionStays) { parent?.children.Remove(this); parent = value; value?.children.Add(this); }
        public void SetAsLastSibling() { parent.children.Remove(this); parent.children.Add(this); }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(.5f, .5f), anchorMax = new Vector2(.5f, .5f), pivot = new Vector2(.5f, .5f);
        public Vector2 sizeDelta = new Vector2(100, 100), anchoredPosition;
        private Rect ParentRect => parent is RectTransform layer ? layer.rect : new Rect(0, 0, Screen.width, Screen.height);
        /// <summary>
        /// The rectangle around the pivot: the anchor box stretched by sizeDelta.
        /// </summary>
        public Rect rect
        {
            get
            {
                var area = ParentRect;
                float width = area.width * (anchorMax.x - anchorMin.x) + sizeDelta.x, height = area.height * (anchorMax.y - anchorMin.y) + sizeDelta.y;
                return new Rect(-pivot.x * width, -pivot.y * height, width, height);
            }
        }
        /// <summary>
        /// The pivot in the parent's space: anchoredPosition from the point between the anchors
        /// that the pivot picks.
        /// </summary>
        public Vector3 localPosition
        {
            get
            {
                var area = ParentRect;
                return new Vector2(area.x + area.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x) + anchoredPosition.x,
                                   area.y + area.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y) + anchoredPosition.y);
            }
        }
        private Vector3 position => parent is RectTransform layer ? layer.position + localPosition : localPosition;
        public Vector2 offsetMin { get => anchoredPosition - Scale(pivot, sizeDelta); set => SetOffsets(value, offsetMax); }
        public Vector2 offsetMax { get => anchoredPosition + Scale(new Vector2(1 - pivot.x, 1 - pivot.y), sizeDelta); set => SetOffsets(offsetMin, value); }
        private void SetOffsets(Vector2 min, Vector2 max) { sizeDelta = max - min; anchoredPosition = min + Scale(pivot, sizeDelta); }
        private static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        /// <summary>
        /// Bottom left, top left, top right, bottom right.
        /// </summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            var area = rect; var origin = position;
            corners[0] = new Vector3(origin.x + area.xMin, origin.y + area.yMin, 0); corners[1] = new Vector3(origin.x + area.xMin, origin.y + area.yMax, 0);
            corners[2] = new Vector3(origin.x + area.xMax, origin.y + area.yMax, 0); corners[3] = new Vector3(origin.x + area.xMax, origin.y + area.yMin, 0);
        }
        public Vector3 InverseTransformPoint(Vector3 point) => point - position;
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            return screenPoint.x >= corners[0].x && screenPoint.x <= corners[2].x && screenPoint.y >= corners[0].y && screenPoint.y <= corners[2].y;
        }
        /// <summary>
        /// With no camera every screen point lies in the rectangle's plane, so this never fails.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera camera, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => default(Vector2);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    }
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }
    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMin => x; public float yMin => y; public float xMax => x + width; public float yMax => y + height;
    }
    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1, 1);
    }

    public static class Mathf
    {
        public static float Abs(float value) => Math.Abs(value);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    }
    public enum KeyCode { None, Escape }
    /// <summary>
    /// The host sets the mouse position and the key pressed this frame.
    /// </summary>
    public static class Input
    {
        public static Vector3 mousePosition;
        public static KeyCode keyDown;
        public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && key == keyDown;
    }
    public static class Time { public static int frameCount; }
    public static class Screen { public static int width = 1920, height = 1080; }
    public enum TextAnchor { MiddleLeft, MiddleCenter }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
    public class Camera : Behaviour { }
    public class Font : Object { }
    public class Sprite : Object { }
    public class Texture : Object { }
    public class Material : Object { }
}

namespace UnityEngine.Events
{
    public class UnityEvent { private Action calls; public void AddListener(Action call) => calls += call; public void Invoke() => calls?.Invoke(); }
    public class UnityEvent<T> { private Action<T> calls; public void AddListener(Action<T> call) => calls += call; public void Invoke(T value) => calls?.Invoke(value); }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public Material material;
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;
        /// <summary>
        /// Nothing is drawn, so there is nothing to rebuild.
        /// </summary>
        public void SetAllDirty() { }
    }
    public class Image : Graphic
    {
        public enum Type { Simple, Sliced }
        public Sprite sprite;
        public Type type;
        public bool fillCenter = true;
    }
    public class RawImage : Graphic { public Texture texture; public Rect uvRect; }
    public class Text : Graphic
    {
        public string text = "";
        public Font font;
        public int fontSize;
        public TextAnchor alignment;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
    }
    public class Selectable : MonoBehaviour { public Graphic targetGraphic; }
    public class Button : Selectable { public readonly UnityEvent onClick = new UnityEvent(); }
    /// <summary>
    /// Typing is the host's: it focuses the field, sets its text and deactivates it, which ends the
    /// edit. The text is shown in textComponent.
    /// </summary>
    public class InputField : Selectable
    {
        public enum LineType { SingleLine }
        public enum ContentType { IntegerNumber, DecimalNumber }
        public Text textComponent;
        public LineType lineType;
        public ContentType contentType;
        public int characterLimit;
        public readonly UnityEvent<string> onEndEdit = new UnityEvent<string>();
        private string value = "";
        public string text { get => value; set { this.value = value; if (textComponent != null) textComponent.text = value; } }
        public bool isFocused { get; private set; }
        /// <summary>
        /// Nothing here listens for changes as they are typed, so this only sets the text.
        /// </summary>
        public void SetTextWithoutNotify(string input) => text = input;
        public void ActivateInputField() => isFocused = true;
        public void DeactivateInputField(bool clearSelection = false) { if (!isFocused) return; isFocused = false; onEndEdit.Invoke(text); }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public enum InputButton { Left, Right }
        public InputButton button;
        public Vector2 position, delta;
        public Camera pressEventCamera;
    }
    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
}
