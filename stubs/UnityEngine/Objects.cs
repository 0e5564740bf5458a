// Stand-in for the Unity engine's object model, resources, screen and application: only the
// members the plugin calls. Components get their messages (Awake, Update, OnGUI, OnDestroy, ...)
// by name, as the engine sends them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class Object
    {
        static readonly List<Object> live = new List<Object>();
        bool destroyed;

        public Object() { live.Add(this); }

        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }

        internal static T[] Live<T>() => live.OfType<T>().ToArray();

        /// <summary>A GameObject takes its components and children with it, each told OnDestroy.</summary>
        public static void DestroyImmediate(Object o)
        {
            if (o == null) return;
            if (o is GameObject g)
            {
                foreach (var c in g.GetComponentsInChildren<Component>(true))
                {
                    c.Send("OnDestroy");
                    c.Forget();
                    c.gameObject.Forget();
                }
                g.transform.SetParent(null);
            }
            // A Component passed alone is only marked destroyed here: it gets no OnDestroy and
            // stays in its GameObject's list, so GetComponentsInChildren still returns it, unlike
            // Unity, which removes it.
            o.Forget();
        }

        void Forget() { destroyed = true; live.Remove(this); }

        // As in the engine, a destroyed object compares equal to null.
        static bool Gone(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object x, Object y) => Gone(x) ? Gone(y) : !Gone(y) && ReferenceEquals(x, y);
        public static bool operator !=(Object x, Object y) => !(x == y);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();
    }

    public class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        /// <summary>
        /// In this stub only the flag changes, and components get no OnEnable or OnDisable as they
        /// would in Unity.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            // Awake is sent here even when the GameObject is inactive, whereas Unity waits until
            // the object is active.
            c.Send("Awake");
            return c;
        }

        /// <summary>Calls the named method, public or not, on each component that has it.</summary>
        public void SendMessage(string method)
        {
            foreach (var c in components.ToArray()) c.Send(method);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!activeSelf && !includeInactive) return;
            found.AddRange(components.OfType<T>());
            foreach (var child in transform.children) child.gameObject.Collect(found, includeInactive);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        internal void Send(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }

        public void SetParent(Transform p)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }
    }

    public class Renderer : Component
    {
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
    }

    public static class Resources
    {
        static Font builtin;

        /// <summary>Every live object of the type, as the engine has them loaded.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live<T>();

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(Font) && path == "LegacyRuntime.ttf")
                return (T)(Object)(builtin ?? (builtin = new Font("LegacyRuntime")));
            throw new ArgumentException("The resource " + path + " could not be loaded from the resource file!");
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        /// <summary>
        /// The new size takes effect at once here, whereas Unity applies a resolution change only
        /// after the current frame ends.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
    }

    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13 }

    public static class Application
    {
        public static RuntimePlatform platform =>
            System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer
            : System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX) ? RuntimePlatform.OSXPlayer
            : RuntimePlatform.LinuxPlayer;

        /// <summary>There is no browser: the address is printed.</summary>
        public static void OpenURL(string url) => Console.WriteLine("[OpenURL] " + url);
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
