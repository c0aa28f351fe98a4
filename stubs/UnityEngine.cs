// Stand-in for the Unity engine (namespace UnityEngine), not the engine: objects, made on the main thread
// only, components, Awake, copies made by Instantiate and a frame that the host plays with Frame.Play. Only
// what the plug-ins call and what their jobs need from it.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1 }

    public class Object
    {
        // The engine's main thread is the one that makes the first object; only it makes objects. The engine's
        // synchronization context is current on it and runs what other threads post to it at the next frame.
        internal static readonly Thread MainThread = Thread.CurrentThread;
        internal static readonly MainThreadContext Context = new MainThreadContext();

        static Object() => SynchronizationContext.SetSynchronizationContext(Context);

        protected Object()
        {
            if (Thread.CurrentThread != MainThread)
                throw new InvalidOperationException($"{GetType().Name} can only be made on the main thread.");
        }

        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }

        public static implicit operator bool(Object exists) => !ReferenceEquals(exists, null);

        // Nothing is unloaded here, so every object already outlives a scene load.
        public static void DontDestroyOnLoad(Object target) { }

        public static GameObject Instantiate(GameObject original) => Instantiate(original, null);

        /// <summary>
        /// Copies the object and its components as the engine copies serialized fields, then wakes the copy
        /// when it is active.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copy = new GameObject(original.name + "(Clone)") { hideFlags = original.hideFlags };
            copy.transform.parent = parent;
            copy.SetActive(original.activeSelf);
            foreach (Component component in original.GetComponents<Component>().Where(c => !(c is Transform)))
            {
                var clone = (Component)Activator.CreateInstance(component.GetType(), true);
                CopyFields(component, clone);
                copy.Attach(clone);
            }
            if (copy.activeInHierarchy)
                foreach (Component component in copy.GetComponents<Component>())
                    GameObject.Send(component, "Awake");
            return copy;
        }

        // Public fields are the serialized ones.
        private static void CopyFields(object from, object to)
        {
            foreach (FieldInfo field in from.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                field.SetValue(to, CopyValue(field.GetValue(from)));
        }

        // References to objects stay; arrays, lists and plain classes are copied, not shared.
        private static object CopyValue(object value)
        {
            if (value == null || value is Object || value is string || value.GetType().IsValueType)
                return value;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                    copy.SetValue(CopyValue(array.GetValue(i)), i);
                return copy;
            }
            object clone = Activator.CreateInstance(value.GetType(), true);
            if (value is IList list)
                foreach (object item in list)
                    ((IList)clone).Add(CopyValue(item));
            else
                CopyFields(value, clone);
            return clone;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        private readonly List<Component> m_components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = Attach(new Transform());
            All.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => activeSelf = value;

        /// <summary>Wakes the new component when the object is active, as the engine does.</summary>
        public T AddComponent<T>() where T : Component
        {
            T component = Attach(Activator.CreateInstance<T>());
            if (activeInHierarchy)
                Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();

        public T[] GetComponents<T>() => m_components.OfType<T>().ToArray();

        internal T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            m_components.Add(component);
            return component;
        }

        // Calls a behaviour's message method (Awake, Update) whatever its access.
        internal static void Send(Component component, string message)
        {
            for (Type type = component.GetType(); component is MonoBehaviour && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
                    return;
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
    }

    public class Transform : Component
    {
        public Transform parent { get; set; }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
    }

    public class ConfigurableJoint : Component
    {
        public Rigidbody connectedBody { get; set; }
    }

    public static class Resources
    {
        /// <summary>Every object that the engine holds, inactive ones too.</summary>
        public static Object[] FindObjectsOfTypeAll(Type type) =>
            GameObject.All.SelectMany(o => o.GetComponents<Object>().Prepend(o)).Where(type.IsInstanceOfType).ToArray();
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    internal sealed class MainThreadContext : SynchronizationContext
    {
        internal readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> Posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback callback, object state) => Posted.Enqueue((callback, state));
    }

    /// <summary>Not the engine's own: the host's call that plays one frame on the main thread.</summary>
    public static class Frame
    {
        /// <summary>What was posted to the main thread, then Update on every enabled behaviour of every active object.</summary>
        public static void Play()
        {
            while (Object.Context.Posted.TryDequeue(out var posted))
                posted.callback(posted.state);
            foreach (GameObject gameObject in GameObject.All.Where(o => o.activeInHierarchy).ToList())
                foreach (MonoBehaviour behaviour in gameObject.GetComponents<MonoBehaviour>())
                    if (behaviour.enabled)
                        GameObject.Send(behaviour, "Update");
        }
    }
}
