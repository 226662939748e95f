// Stand-in for the Unity engine: objects, game objects, components and behaviours, the unscaled
// clock, and PlayFrame, which plays one frame as the engine would. Unity calls a behaviour's
// Awake, LateUpdate and OnDestroy by name, whether they are public or not.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private bool destroyed;

        public string name;

        public static implicit operator bool(Object obj) => obj != null && !obj.destroyed;

        public static void Destroy(Object obj)
        {
            if (!obj)
                return;
            obj.destroyed = true;
            if (obj is GameObject gameObject)
                gameObject.components.ForEach(Destroy);
            else if (obj is MonoBehaviour behaviour)
            {
                MonoBehaviour.live.Remove(behaviour);
                behaviour.Call("OnDestroy");
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = "GameObject") => this.name = name;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                MonoBehaviour.live.Add(behaviour);
                behaviour.Call("Awake");
            }
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault(component => component);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        internal static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();

        internal void Call(string method) => GetType()
            .GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null)
            ?.Invoke(this, null);
    }

    public static class Time
    {
        public static float unscaledTime { get; private set; }

        /// <summary>Plays one frame: the clock moves on, network messages are handled, then each live behaviour's LateUpdate runs.</summary>
        public static void PlayFrame(float deltaTime)
        {
            unscaledTime += deltaTime;
            Networking.NetworkConnection.HandleArrivals();
            foreach (var behaviour in MonoBehaviour.live.ToList())
                if (behaviour)
                    behaviour.Call("LateUpdate");
        }
    }
}
