// Stand-in for the Unity engine's objects, components and frame loop: not Unity. It keeps only
// what the module calls, and plays a frame when its host (the example or a test) asks for one.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private bool _destroyed;

        public static implicit operator bool(Object exists)
        {
            return !ReferenceEquals(exists, null) && !exists._destroyed;
        }

        /// <summary>
        /// Destroys at once: a GameObject takes its components with it, each getting OnDestroy.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                foreach (var component in gameObject.Components)
                {
                    Destroy(component);
                }
            }
            else if (obj is MonoBehaviour behaviour && behaviour)
            {
                MonoBehaviour.Live.Remove(behaviour);
                behaviour.SendMessage("OnDestroy");
            }

            obj._destroyed = true;
        }

        /// <summary>
        /// There are no scenes to load here, so every object already outlives them.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class GameObject : Object
    {
        internal readonly List<MonoBehaviour> Components = new List<MonoBehaviour>();

        public GameObject(string name)
        {
            this.name = name;
        }

        public string name { get; }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            var component = new T { gameObject = this };
            Components.Add(component);
            MonoBehaviour.Live.Add(component);
            return component;
        }
    }

    public class MonoBehaviour : Object
    {
        internal static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();

        public GameObject gameObject { get; internal set; }

        /// <summary>
        /// Stand-in only: plays one frame, running Update of every live MonoBehaviour.
        /// </summary>
        public static void PlayFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            SendToAll("Update");
        }

        internal static void SendToAll(string message)
        {
            foreach (var behaviour in Live.ToArray())
            {
                behaviour.SendMessage(message);
            }
        }

        internal void SendMessage(string message)
        {
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, null);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            return new T();
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }
}
