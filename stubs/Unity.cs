// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI): no rendering, only objects, their
// hierarchy, rect geometry and the values the plugin sets, so the plugin's code can run outside the game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new(0f, 0f);
        public static Vector2 one => new(1f, 1f);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0f);
        public override string ToString() => $"({x:0.0}, {y:0.0})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new(1f, 1f, 1f, 1f);
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public class Object
    {
        public string name { get; set; }
    }

    public class GameObject : Object
    {
        private readonly List<Component> _components = new();

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// A RectTransform among the components becomes the transform, as in the engine.
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            _components.Add(transform);
            foreach (Type type in components.Where(t => t != typeof(RectTransform))) AddComponent(type);
        }

        /// <summary>
        /// Only flips the flag; Unity also sends OnEnable or OnDisable to the components.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// The engine calls a new component's Awake straight away.
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            _components.Add(component);
            // Runs Awake even on an inactive object, unlike Unity, which waits until the object is
            // first active; OnEnable and Start never run here.
            type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            T own = GetComponent<T>();
            return own != null ? own : transform.Children.Select(c => c.gameObject.GetComponentInChildren<T>(includeInactive)).FirstOrDefault(c => c != null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new();

        public Transform parent { get; private set; }

        /// A plain transform stands at its parent's origin.
        public virtual Vector3 localPosition => default;

        /// No rotation or scale: the world position adds up the local positions.
        public Vector3 position => parent == null ? localPosition : parent.position + localPosition;

        /// <summary>
        /// Ignores worldPositionStays: the local position is kept and the world position follows
        /// the new parent, whereas Unity with true adjusts the local values to keep the world
        /// position.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            this.parent?.Children.Remove(this);
            this.parent = parent;
            parent?.Children.Add(this);
        }

        /// <summary>
        /// Looks only at direct children by exact name; Unity's Find also follows a path such as
        /// "a/b" through descendants.
        /// </summary>
        public Transform Find(string name) => Children.FirstOrDefault(c => c.gameObject.name == name);

        public void SetAsLastSibling()
        {
            parent?.Children.Remove(this);
            parent?.Children.Add(this);
        }

        public Vector3 InverseTransformPoint(Vector3 point) => point - position;
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }

        private Vector2 ParentSize => parent is RectTransform rect ? rect.Size : Vector2.zero;

        /// The rect's size: sizeDelta plus the part of the parent that the anchors span.
        internal Vector2 Size => sizeDelta + new Vector2((anchorMax.x - anchorMin.x) * ParentSize.x, (anchorMax.y - anchorMin.y) * ParentSize.y);

        /// The pivot's place in the parent: the anchors' reference point, measured from the
        /// parent's pivot, plus anchoredPosition.
        public override Vector3 localPosition
        {
            get
            {
                Vector2 parentPivot = parent is RectTransform rect ? rect.pivot : Vector2.zero;
                float ax = anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x;
                float ay = anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y;
                return new Vector2((ax - parentPivot.x) * ParentSize.x, (ay - parentPivot.y) * ParentSize.y) + anchoredPosition;
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y);
            set => SetOffsets(value, offsetMax);
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + new Vector2(sizeDelta.x * (1f - pivot.x), sizeDelta.y * (1f - pivot.y));
            set => SetOffsets(offsetMin, value);
        }

        private void SetOffsets(Vector2 min, Vector2 max)
        {
            sizeDelta = max - min;
            anchoredPosition = min + new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y);
        }

        /// Lower left, upper left, upper right, lower right, in world space.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Vector3 min = position - new Vector3(Size.x * pivot.x, Size.y * pivot.y, 0f);
            fourCornersArray[0] = min;
            fourCornersArray[1] = min + new Vector3(0f, Size.y, 0f);
            fourCornersArray[2] = min + new Vector3(Size.x, Size.y, 0f);
            fourCornersArray[3] = min + new Vector3(Size.x, 0f, 0f);
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Button : MonoBehaviour
    {
        public ButtonClickedEvent onClick { get; } = new();

        public class ButtonClickedEvent
        {
            private readonly List<Action> _listeners = new();
            public void AddListener(Action call) => _listeners.Add(call);
            /// The host's click.
            public void Invoke() => _listeners.ForEach(l => l());
        }
    }
}
