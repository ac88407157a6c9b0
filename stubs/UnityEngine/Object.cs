// Stand-in for the Unity engine: only the members that ZENRIVAN.Common calls. Scenes, the object
// hierarchy and the engine's frame loop are not rebuilt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        private static int _lastInstanceId;
        private readonly int _instanceId = Interlocked.Increment(ref _lastInstanceId);

        public virtual string name { get; set; }

        public int GetInstanceID()
        {
            return _instanceId;
        }

        /// <summary>
        /// The first live component of the type, or null.
        /// </summary>
        public static Object FindObjectOfType(Type type)
        {
            lock (GameObject.Live)
            {
                return GameObject.Live.SelectMany(gameObject => gameObject.Components).FirstOrDefault(type.IsInstanceOfType);
            }
        }

        /// <summary>
        /// Calls OnDestroy of each component it takes away, as the engine does, at once rather than
        /// at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            var gameObject = obj as GameObject;
            var component = obj as Component;
            if (gameObject != null)
            {
                foreach (var item in gameObject.Components.ToArray())
                {
                    Destroy(item);
                }
                lock (GameObject.Live)
                {
                    GameObject.Live.Remove(gameObject);
                }
            }
            else if (component != null)
            {
                lock (GameObject.Live)
                {
                    component.gameObject.Components.Remove(component);
                }
                component.Call("OnDestroy");
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // The stand-in loads no scenes, so every object already outlives them.
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> Live = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            lock (Live)
            {
                Live.Add(this);
            }
        }

        /// <summary>
        /// Calls the new component's Awake, as the engine does.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            lock (Live)
            {
                Components.Add(component);
            }
            component.Call("Awake");
            return component;
        }

        public T GetComponent<T>()
        {
            return Components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// The stand-in has no hierarchy, so these are the object's own components.
        /// </summary>
        public T[] GetComponentsInChildren<T>()
        {
            return Components.OfType<T>().ToArray();
        }

        /// <summary>
        /// Calls the method on each component that has one.
        /// </summary>
        public void SendMessage(string methodName, SendMessageOptions options)
        {
            foreach (var component in Components.ToArray())
            {
                component.Call(methodName);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            gameObject.SendMessage(methodName, options);
        }

        /// <summary>
        /// Calls a method without parameters by name, whatever its access, as the engine calls
        /// Awake, OnDestroy and messages.
        /// </summary>
        internal void Call(string methodName)
        {
            for (var type = GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(this, null);
                    return;
                }
            }
        }
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Runs the routine up to its first yield at once, as the engine does. Its later steps
        /// belong to the engine's frame loop, which the stand-in has not.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            routine.MoveNext();
            return new Coroutine();
        }

        // Nothing runs past its first yield in the stand-in, so there is nothing left to stop.
        public void StopCoroutine(IEnumerator routine)
        {
        }

        public void StopCoroutine(Coroutine routine)
        {
        }

        public void StopAllCoroutines()
        {
        }
    }

    public sealed class Coroutine
    {
        internal Coroutine()
        {
        }
    }

    public enum SendMessageOptions
    {
        DontRequireReceiver
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
