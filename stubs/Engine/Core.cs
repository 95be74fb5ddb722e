// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform, RectTransform, coroutines, attributes, Debug): a plain hierarchy whose
// lifecycle and coroutines the PlayerLoop of Loop.cs drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objectName;
        public virtual string name { get => objectName; set => objectName = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        public static void Destroy(Object o) { if (o != null) PlayerLoop.destroyQueue.Add(o); }
        public static void DestroyImmediate(Object o) { if (o != null) PlayerLoop.DestroyNow(o); }
        /// <summary>
        /// Empty here, as there are no scene loads; Unity marks the object to survive loading a new
        /// scene.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T clone = Instantiate(original);
            Transform t = (clone as GameObject)?.transform ?? (clone as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return clone;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object =>
            PlayerLoop.objects.ToArray().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).Where(c => c != null).ToArray();
        public override string ToString() => name;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        public string tag = "Untagged";
        public Transform transform { get; private set; }
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] types) : this(name, types.Contains(typeof(RectTransform)))
        {
            foreach (Type t in types) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            transform = rect ? new RectTransform() : new Transform();
            transform.go = this;
            components.Add(transform);
            PlayerLoop.objects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == active) return;
            bool was = activeInHierarchy;
            active = value;
            if (!was && activeInHierarchy) PlayerLoop.Activate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb) PlayerLoop.behaviours.Add(mb);
            if (activeInHierarchy) PlayerLoop.Awaken(c);
            return c;
        }

        public T GetComponent<T>() => components.Where(c => c != null).OfType<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        static void Collect<T>(Transform t, bool inactive, List<T> found)
        {
            if (t.gameObject == null || t.gameObject.destroyed || (!inactive && !t.gameObject.activeInHierarchy)) return;
            found.AddRange(t.gameObject.components.Where(c => c != null).OfType<T>());
            foreach (Transform child in t.children.ToArray()) Collect(child, inactive, found);
        }

        public bool CompareTag(string t) => tag == t;

        /// <summary>The first active object of that name.</summary>
        public static GameObject Find(string name)
        {
            // Names are compared whole, so a name containing '/' is never taken as a path, unlike
            // Unity, which walks the hierarchy for it.
            return PlayerLoop.objects.ToArray().FirstOrDefault(g => g.name == name && g.activeInHierarchy && !g.destroyed);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        public GameObject gameObject => go;
        public virtual Transform transform => go?.transform;
        public override string name { get => go?.name ?? base.name; set { if (go != null) go.name = value; else base.name = value; } }
        public string tag { get => go.tag; set => go.tag = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public bool CompareTag(string t) => go.CompareTag(t);
        internal Component CloneRaw() => (Component)MemberwiseClone();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal float resumeAt;
        internal int steppedFrame = -1;
        internal bool done;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => StartNamed(routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var method = PlayerLoop.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (method == null) throw new MissingMethodException(GetType().Name, methodName);
            object result = method.Invoke(this, value == null ? null : new[] { value });
            return result is IEnumerator e ? StartNamed(e, methodName) : null;
        }
        Coroutine StartNamed(IEnumerator routine, string methodName)
        {
            var c = new Coroutine { owner = this, methodName = methodName };
            c.stack.Push(routine);
            PlayerLoop.coroutines.Add(c);
            PlayerLoop.Step(c);
            return c;
        }
        public void StopCoroutine(string methodName) { foreach (var c in PlayerLoop.coroutines.Where(c => c.owner == this && c.methodName == methodName)) c.done = true; }
        public void StopCoroutine(Coroutine c) { if (c != null) c.done = true; }
        public void StopAllCoroutines() { foreach (var c in PlayerLoop.coroutines.Where(c => c.owner == this)) c.done = true; }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;

        public override Transform transform => this;
        public Transform parent { get => parentTransform; set => SetParent(value); }
        /// <summary>Keeps the local values, as one plain rule.</summary>
        public void SetParent(Transform newParent)
        {
            // Unity's SetParent keeps the world position by default; this one keeps local values,
            // so a reparented object can move in the world.
            bool was = gameObject == null || gameObject.activeInHierarchy;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (gameObject != null && !was && gameObject.activeInHierarchy) PlayerLoop.Activate(gameObject);
        }

        public Vector3 position
        {
            // The world position is the parent's position plus the local one, leaving out the
            // parent's rotation and scale, which Unity applies.
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }
        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Euler(value.rawEuler - parent.rotation.rawEuler);
        }
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.gameObject != null && !c.gameObject.destroyed && c.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public Transform FindChild(string name) => Find(name);
        public void SetSiblingIndex(int index)
        {
            if (parent == null) return;
            parent.children.Remove(this);
            parent.children.Insert(Math.Min(index, parent.children.Count), this);
        }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    /// <summary>A Transform with a size; anchored position is the local position, as one plain rule.</summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Vector3 anchoredPosition3D { get => localPosition; set => localPosition = value; }
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { Vector2 d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { Vector2 d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menu) { } }

    public static class Debug
    {
        /// <summary>
        /// Writes to standard error with a prefix, instead of Unity's console.
        /// </summary>
        public static void Log(object message) => Console.Error.WriteLine("log: " + message);
    }
}
