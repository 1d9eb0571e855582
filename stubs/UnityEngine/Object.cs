// Stand-in for the Unity engine's core objects (UnityEngine.CoreModule). Not the engine: a plain
// scene of GameObjects and components with Unity's lifecycle (Awake, Start, Update, OnDestroy),
// Instantiate with reference remapping and Destroy with Unity's null, so the plug-in's code runs
// outside the editor and player. Frames are stepped by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        [SerializeField] private string m_Name = "";
        [NonSerialized] internal bool destroyed;

        public virtual string name { get { return m_Name; } set { m_Name = value; } }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return o != null; }

        /// <summary>
        /// Plain reference identity, so a destroyed object does not Equals null here, whereas
        /// Unity's Equals follows the same null rule as ==.
        /// </summary>
        public override bool Equals(object other) { return ReferenceEquals(this, other); }

        public override int GetHashCode() { return base.GetHashCode(); }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Cloner.Instantiate(original, null, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Cloner.Instantiate(original, parent, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return Cloner.Instantiate(original, parent, true, position, rotation);
        }

        /// <summary>
        /// Destruction happens at once, whereas Unity destroys the object at the end of the current
        /// frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            GameObject go = obj as GameObject;
            if (go != null) { go.DestroyHierarchy(); return; }
            Component component = obj as Component;
            if (component != null && component.gameObject != null)
            {
                component.gameObject.RemoveComponent(component);
                // OnDestroy is sent even to a component that never woke, whereas Unity sends it
                // only to objects that were active.
                Lifecycle.Call(component, "OnDestroy");
            }
            obj.destroyed = true;
        }
    }

    public class GameObject : Object
    {
        [SerializeField] internal List<Component> m_Components = new List<Component>();
        [SerializeField] private bool m_Active = true;
        [SerializeField] public int layer;
        [NonSerialized] internal bool inScene;

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            EngineLoop.AddToScene(this);
        }

        /// <summary>Made by the cloner and the bundle reader: no Transform added, not in the scene.</summary>
        internal GameObject(bool bare) { }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return (Transform)m_Components[0]; } }
        public bool activeSelf { get { return m_Active; } }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !m_Active || !inScene) return false;
                Transform parent = transform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        /// <summary>
        /// Activation only sends Awake; no OnEnable or OnDisable is called here, either by
        /// SetActive or by setting enabled, unlike Unity.
        /// </summary>
        public void SetActive(bool value)
        {
            m_Active = value;
            if (activeInHierarchy) Lifecycle.AwakeHierarchy(this);
        }

        public T AddComponent<T>() where T : Component
        {
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.m_GameObject = this;
            m_Components.Add(component);
            if (activeInHierarchy) Lifecycle.Awake(component);
            return component;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component c in m_Components)
                if (c is T && !c.destroyed) return c as T;
            return null;
        }

        /// <summary>Includes inactive children, as Unity's includeInactive overload does.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class
        {
            List<T> found = new List<T>();
            foreach (Component c in m_Components) if (c is T && !c.destroyed) found.Add(c as T);
            foreach (Transform child in transform.children)
                if (includeInactive || child.gameObject.activeSelf) found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            return found.ToArray();
        }

        internal IEnumerable<Component> Components { get { return m_Components; } }

        internal void RemoveComponent(Component c) { m_Components.Remove(c); }

        internal void DestroyHierarchy()
        {
            if (destroyed) return;
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyHierarchy();
            foreach (Component c in m_Components.ToArray())
            {
                if (c.awoken) Lifecycle.Call(c, "OnDestroy");
                c.destroyed = true;
            }
            if (transform.parent != null) transform.parent.children.Remove(transform);
            EngineLoop.scene.Remove(this);
            inScene = false;
            destroyed = true;
        }
    }

    public class Component : Object
    {
        [SerializeField] internal GameObject m_GameObject;
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool started;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }
        public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }

        public T GetComponent<T>() where T : class { return m_GameObject.GetComponent<T>(); }

        /// <summary>
        /// Inactive parents are searched too, whereas Unity's overload without includeInactive
        /// skips inactive GameObjects.
        /// </summary>
        public T GetComponentInParent<T>() where T : class
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.GetComponent<T>();
                if (found != null) return found;
            }
            return null;
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(this, routine);
            EngineLoop.coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// No Awake is called on the new instance, whereas Unity's CreateInstance calls Awake and
        /// OnEnable.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)Activator.CreateInstance(typeof(T), true);
        }
    }

    public enum Space { Self }

    public class Transform : Component
    {
        [SerializeField] private Vector3 m_LocalPosition = Vector3.zero;
        [SerializeField] private Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] private Vector3 m_LocalScale = Vector3.one;
        [SerializeField] private Transform m_Parent;
        [SerializeField] internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
        public int childCount { get { return children.Count; } }

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 p = position;
            Quaternion r = rotation;
            if (m_Parent != null) m_Parent.children.Remove(this);
            m_Parent = newParent;
            if (newParent != null) newParent.children.Add(this);
            // Only world position and rotation are kept; localScale is left as is, whereas Unity
            // also adjusts it to keep the world scale.
            if (worldPositionStays) { position = p; rotation = r; }
        }

        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
        {
            localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, point);
            return m_Parent == null ? local : m_Parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = m_Parent == null ? point : m_Parent.InverseTransformPoint(point);
            Vector3 p = Quaternion.Inverse(m_LocalRotation) * (inParent - m_LocalPosition);
            return new Vector3(p.x / m_LocalScale.x, p.y / m_LocalScale.y, p.z / m_LocalScale.z);
        }

        public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
    }

    public class Coroutine
    {
        internal readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingOn;
        private int yieldFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool CanResume()
        {
            Coroutine inner = waitingOn as Coroutine;
            if (inner != null) return inner.done;
            AsyncOperation operation = waitingOn as AsyncOperation;
            if (operation != null && !operation.isDone) return false;
            // Any other yielded value, including one Unity would treat as a timed wait, just
            // resumes on the next frame.
            return EngineLoop.frameCount > yieldFrame;
        }

        /// <summary>Runs the routine until it yields something to wait for, or ends.</summary>
        internal void Advance()
        {
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext()) { stack.Pop(); continue; }
                object current = top.Current;
                IEnumerator nested = current as IEnumerator;
                if (nested != null) { stack.Push(nested); continue; }
                Coroutine inner = current as Coroutine;
                if (inner != null && inner.done) continue;
                waitingOn = current;
                yieldFrame = EngineLoop.frameCount;
                return;
            }
            done = true;
        }
    }

    public class AsyncOperation
    {
        /// <summary>
        /// Always done, since every operation here finishes before it is returned; in Unity isDone
        /// stays false until the background work ends.
        /// </summary>
        public bool isDone { get { return true; } }
    }

    public static class Time
    {
        /// <summary>
        /// A plain field that EngineLoop.Step overwrites each frame; in Unity deltaTime is a
        /// read-only property set by the engine.
        /// </summary>
        public static float deltaTime = 0.02f;
    }

    public enum LogType { Error, Log }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        internal static void Report(object message, LogType type)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine((type == LogType.Error ? "[Error] " : "") + text);
            // The stack trace is always passed as an empty string, unlike Unity, which passes the
            // real trace.
            if (logMessageReceived != null) logMessageReceived(text, "", type);
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Application.Report(message, LogType.Log); }
        public static void LogError(object message) { Application.Report(message, LogType.Error); }
    }

    /// <summary>
    /// The stand-in's own player loop: steps frames (Start, Update, then coroutines) and empties the
    /// scene between runs.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        public static int frameCount { get; private set; }

        internal static void AddToScene(GameObject go)
        {
            go.inScene = true;
            scene.Add(go);
        }

        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            frameCount++;
            List<MonoBehaviour> live = scene.ToArray()
                .Where(go => go.activeInHierarchy)
                .SelectMany(go => go.Components.OfType<MonoBehaviour>().ToArray()).ToList();
            foreach (MonoBehaviour b in live)
            {
                if (!b.started && b.enabled && !b.destroyed && b.gameObject.activeInHierarchy)
                {
                    b.started = true;
                    Lifecycle.Call(b, "Start");
                }
            }
            foreach (MonoBehaviour b in live)
            {
                if (b.started && b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Lifecycle.Call(b, "Update");
            }
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy) c.done = true;
                else if (c.CanResume()) c.Advance();
            }
            coroutines.RemoveAll(c => c.done);
        }

        public static void Run(int frames, float deltaTime)
        {
            for (int i = 0; i < frames; i++) Step(deltaTime);
        }

        /// <summary>Steps frames until the condition holds; false if it never did within maxFrames.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames, float deltaTime)
        {
            for (int i = 0; i < maxFrames && !condition(); i++) Step(deltaTime);
            return condition();
        }

        public static void Reset()
        {
            foreach (GameObject go in scene.ToArray())
                if (go.transform.parent == null) go.DestroyHierarchy();
            foreach (GameObject go in scene) go.inScene = false;
            scene.Clear();
            coroutines.Clear();
        }
    }

    internal static class Lifecycle
    {
        private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        internal static void Call(Component component, string message)
        {
            if (!(component is MonoBehaviour)) return;
            var key = new KeyValuePair<Type, string>(component.GetType(), message);
            MethodInfo method;
            if (!methods.TryGetValue(key, out method))
            {
                for (Type t = key.Key; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = method;
            }
            if (method == null) return;
            // An exception from a message method is rethrown and ends the current Step, whereas
            // Unity logs it and goes on with the other scripts.
            try { method.Invoke(component, null); }
            catch (TargetInvocationException e) { throw new Exception(component.GetType().Name + "." + message + " threw: " + e.InnerException.Message, e.InnerException); }
        }

        internal static void Awake(Component component)
        {
            if (component.awoken) return;
            component.awoken = true;
            Call(component, "Awake");
        }

        internal static void AwakeHierarchy(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.Components.ToArray()) Awake(c);
            foreach (Transform child in go.transform.children.ToArray()) AwakeHierarchy(child.gameObject);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
}
