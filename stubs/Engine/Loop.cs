// Stand-in for Unity's player loop, Time and Input: runs frames (input, Starts, FixedUpdates,
// Updates, coroutines, audio, tweens, OnGUI, end-of-frame destroys with their OnDestroy) and clones
// objects for Instantiate. The host (the start) feeds input and calls Frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Objects, behaviours, coroutines, audio sources and pending destroys sit in global lists that
    /// Frame walks in a fixed order. Script messages are found by reflection, the lookups are
    /// cached, and exceptions thrown inside them are logged. Coroutines run on a stack of nested
    /// enumerators. Cloner copies a GameObject tree, remaps references among the copies and then
    /// activates the result.
    /// </summary>
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// A constant here; in Unity fixedDeltaTime is a settable property whose default is this
        /// value.
        /// </summary>
        public const float fixedDeltaTime = 0.02f;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
        public Vector2 deltaPosition;
    }

    public static class Input
    {
        internal static readonly List<Touch> touches = new List<Touch>();
        internal static bool mouseDown, mouseUp;
        public static int touchCount => touches.Count;
        public static Touch GetTouch(int index) => touches[index];
        public static Vector3 mousePosition { get; internal set; }
        /// <summary>
        /// Only button 0 can ever be down or up here; Unity also reports the right and middle
        /// buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && mouseUp;

        /// <summary>The host's touch for the coming frame; a touch also drives the mouse.</summary>
        public static void SetTouch(TouchPhase phase, Vector2 position, Vector2 delta)
        {
            // At most one touch exists at a time here, while Unity reports every finger on the
            // screen.
            touches.Clear();
            touches.Add(new Touch { phase = phase, position = position, deltaPosition = delta });
            mousePosition = position;
            mouseDown = phase == TouchPhase.Began;
            mouseUp = phase == TouchPhase.Ended;
        }
        public static void ClearTouch() { touches.Clear(); mouseDown = mouseUp = false; }
    }

    public static class PlayerLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<AudioSource> audioSources = new List<AudioSource>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static float fixedTime;
        public static int frameCount { get; private set; }

        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            var key = (type, name, parameters);
            if (methods.TryGetValue(key, out var found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters);
            return methods[key] = found;
        }

        static void Call(MonoBehaviour mb, string name, params object[] args)
        {
            var m = FindMethod(mb.GetType(), name, args.Length);
            if (m == null) return;
            try { m.Invoke(mb, args.Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Report(e.InnerException); }
        }

        /// <summary>A script's exception is logged, as Unity logs it, and the frame goes on.</summary>
        static void Report(Exception e) => Console.Error.WriteLine("exception: " + e);

        internal static void Awaken(Component c)
        {
            if (c is MonoBehaviour mb && !mb.destroyed)
            {
                if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
                if (mb.enabled) Call(mb, "OnEnable");
            }
        }

        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray()) Awaken(c);
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject != null && child.gameObject.activeSelf) Activate(child.gameObject);
        }

        static IEnumerable<MonoBehaviour> Live() =>
            behaviours.ToArray().Where(b => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy);

        public static void Frame(float dt)
        {
            frameCount++;
            Time.deltaTime = dt;
            Time.time += dt;
            var live = Live().ToArray();
            foreach (var b in live) if (!b.started && !b.destroyed) { b.started = true; Call(b, "Start"); }
            for (fixedTime += dt; fixedTime >= Time.fixedDeltaTime; fixedTime -= Time.fixedDeltaTime)
            {
                Time.deltaTime = Time.fixedDeltaTime;
                foreach (var b in live) if (!b.destroyed) Call(b, "FixedUpdate");
                Time.deltaTime = dt;
            }
            foreach (var b in live) if (b.started && !b.destroyed && b.enabled && b.gameObject.activeInHierarchy) Call(b, "Update");
            foreach (var c in coroutines.ToArray()) if (Ready(c)) Step(c);
            coroutines.RemoveAll(c => c.done);
            foreach (var a in audioSources.ToArray()) a.Advance(dt);
            LeanTween.Advance(dt);
            // OnGUI is called once per frame here; Unity calls it once per GUI event, so several
            // times a frame, at least for layout and repaint.
            foreach (var b in Live()) if (b.started) Call(b, "OnGUI");
            foreach (var o in destroyQueue.ToArray()) DestroyNow(o);
            destroyQueue.Clear();
        }

        public static void SendPause(bool paused)
        {
            foreach (var b in Live()) Call(b, "OnApplicationPause", paused);
        }

        public static void SendQuit()
        {
            foreach (var b in Live()) Call(b, "OnApplicationQuit");
        }

        static bool Ready(Coroutine c)
        {
            if (c.done || c.steppedFrame == frameCount) return false;
            // A coroutine ends here only when its owner is null; Ready checks no active state,
            // while Unity also stops a coroutine when its GameObject is deactivated.
            if (c.owner == null) { c.done = true; return false; }
            switch (c.waitingOn)
            {
                case WaitForSeconds _: return Time.time >= c.resumeAt;
                case WWW w: return w.isDone;
                case Coroutine other: return other.done;
                default: return true;
            }
        }

        internal static void Step(Coroutine c)
        {
            c.steppedFrame = frameCount;
            while (!c.done)
            {
                if (c.stack.Count == 0) { c.done = true; return; }
                IEnumerator top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Report(e); c.done = true; return; }
                if (!moved) { c.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.waitingOn = y;
                if (y is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
                return;
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) { if (c is MonoBehaviour mb && mb.awoken) Call(mb, "OnDestroy"); c.destroyed = true; }
                go.transform.parent?.children.Remove(go.transform);
                objects.Remove(go);
            }
            else if (o is Component comp && comp.gameObject != null)
            {
                if (comp is MonoBehaviour mb && mb.awoken) Call(mb, "OnDestroy");
                comp.gameObject.components.Remove(comp);
            }
            o.destroyed = true;
            behaviours.RemoveAll(b => b.destroyed);
        }
    }

    /// <summary>Instantiate: copies a GameObject tree with its components, pointing references
    /// inside the tree at the copies; each copy gets fresh events. A Material is copied too.</summary>
    static class Cloner
    {
        internal static Object Clone(Object original)
        {
            if (original is Material m) return new Material(m);
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>();
            GameObject copy = CopyTree(source, map);
            foreach (var pair in map.ToArray()) if (pair.Value is Component c && !(c is Transform)) FixFields(c, map);
            copy.name = source.name + "(Clone)";
            PlayerLoop.Activate(copy);
            return original is GameObject ? copy : (Object)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform) { tag = source.tag };
            if (!source.activeSelf) copy.SetActive(false);
            map[source] = copy;
            map[source.transform] = copy.transform;
            Transform st = source.transform, ct = copy.transform;
            ct.localPosition = st.localPosition; ct.localScale = st.localScale; ct.localRotation = st.localRotation;
            if (st is RectTransform sr && ct is RectTransform cr)
            { cr.sizeDelta = sr.sizeDelta; cr.anchorMin = sr.anchorMin; cr.anchorMax = sr.anchorMax; cr.pivot = sr.pivot; }
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                Component k = c.CloneRaw();
                k.go = copy;
                if (k is MonoBehaviour mb) { mb.awoken = mb.started = false; PlayerLoop.behaviours.Add(mb); }
                copy.components.Add(k);
                map[c] = k;
            }
            foreach (Transform child in st.children.ToArray())
                if (child.gameObject != null && !child.gameObject.destroyed) CopyTree(child.gameObject, map).transform.SetParent(ct);
            return copy;
        }

        static void FixFields(Component c, Dictionary<object, object> map)
        {
            for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    object v = f.GetValue(c);
                    // Event fields on the copy are replaced with empty events, so listeners are
                    // lost; Unity's Instantiate keeps the listeners set in the Inspector.
                    if (v is UnityEngine.Events.UnityEventBase) f.SetValue(c, Activator.CreateInstance(v.GetType()));
                    else if (v != null && map.TryGetValue(v, out object mapped)) f.SetValue(c, mapped);
                    else if (v is Array a) { var b = (Array)a.Clone(); for (int i = 0; i < b.Length; i++) if (b.GetValue(i) is object e && map.TryGetValue(e, out object me)) b.SetValue(me, i); f.SetValue(c, b); }
                    else if (v is IList list && v.GetType().IsGenericType)
                    {
                        var copy = (IList)Activator.CreateInstance(v.GetType());
                        foreach (object e in list) copy.Add(e != null && map.TryGetValue(e, out object me) ? me : e);
                        f.SetValue(c, copy);
                    }
                }
        }
    }
}
