// Stand-in for the Unity engine (UnityEngine): only the members that the plug-in and the host's
// part call. There is no frame loop, so AddComponent runs Awake and then Start at once.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int nextId;
        private readonly int id = ++nextId;

        public int GetInstanceID()
        {
            return id;
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public Component AddComponent(Type type)
        {
            Component comp = (Component)Activator.CreateInstance(type);
            comp.gameObject = this;
            components.Add(comp);
            foreach (string name in new[] { "Awake", "Start" })
            {
                MethodInfo m = type.GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (m != null) m.Invoke(comp, null);
            }
            return comp;
        }

        public Component GetComponent(Type type)
        {
            return components.Find(type.IsInstanceOfType);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Component GetComponent(Type type)
        {
            return gameObject.GetComponent(type);
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        /// <summary>
        /// Reads a live clock on every call, whereas Unity's unscaledTime stays fixed through a
        /// frame at the time that frame began.
        /// </summary>
        public static float unscaledTime
        {
            get { return (float)clock.Elapsed.TotalSeconds; }
        }
    }
}
