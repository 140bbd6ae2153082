// Stand-in for the Unity engine: only the members the plug-in, its example and its tests call.
// Like the engine, AddComponent sends the new component its Awake and Destroy sends OnDestroy.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        public static void Destroy(Object obj) => Send(obj, "OnDestroy");

        protected static void Send(Object target, string message) =>
            target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);
    }

    public class GameObject : Object
    {
        private readonly List<Component> _components = new();

        public GameObject(string name) { this.name = name; }

        public T GetComponent<T>() where T : Component => _components.Find(c => c is T) as T;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            _components.Add(component);
            Send(component, "Awake");
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get; } = new();
        public override string name { get => gameObject.name; set => gameObject.name = value; }
    }

    public class MonoBehaviour : Component { }

    public class Transform { public Vector3 position; }

    public struct Vector3 { }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }
}
