// Stand-in for the Unity engine's object model: GameObject, Component and MonoBehaviour, whose
// messages (Awake, Start, Update, OnDestroy, ...) the PlayerLoop calls by reflection as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; } = "";

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o && this == o;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        /// <summary>
        /// Destruction takes effect at once, whereas Unity destroys the object at the end of the
        /// current frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (Component c in go.components.ToArray())
                {
                    Destroy(c);
                }
                GameObject.all.Remove(go);
            }
            else if (obj is Component c && !c.destroyed)
            {
                c.gameObject.components.Remove(c);
                if (c is MonoBehaviour mb && mb.awoken)
                {
                    mb.SendMessage("OnDestroy");
                }
            }
            if (obj != null)
            {
                obj.destroyed = true;
            }
        }
    }

    public class ScriptableObject : Object
    {
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        bool _active = true;

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
        }

        /// <summary>
        /// Turning an object off stops nothing here: its awoken behaviours still get Start, Update
        /// and coroutines, and no OnEnable or OnDisable is sent, unlike Unity.
        /// </summary>
        public void SetActive(bool value)
        {
            _active = value;
            if (value)
            {
                foreach (Component c in components.ToArray())
                {
                    (c as MonoBehaviour)?.DoAwake();
                }
            }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.gameObject = this;
            components.Add(c);
            if (_active)
            {
                (c as MonoBehaviour)?.DoAwake();
            }
            return c;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.Find(c => c is T) as T;
        }

        public static GameObject Find(string name)
        {
            // Inactive objects are found too, whereas Unity's Find returns only active ones.
            return all.Find(go => go.name == name);
        }

        /// <summary>
        /// With no receiver nothing happens, whereas Unity's default logs an error.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (Component c in components.ToArray())
            {
                c.SendMessage(methodName, value);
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

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        internal void SendMessage(string methodName, params object[] args)
        {
            foreach (MethodInfo m in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                int count = m.GetParameters().Length;
                if (m.Name == methodName && count <= args.Length)
                {
                    try
                    {
                        m.Invoke(this, args[..count]);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException);
                    }
                    return;
                }
            }
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken;
        internal bool started;

        internal void DoAwake()
        {
            if (!awoken)
            {
                awoken = true;
                PlayerLoop.behaviours.Add(this);
                SendMessage("Awake");
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine(this, routine);
            PlayerLoop.coroutines.Add(c);
            c.Step(false);
            return c;
        }
    }

    public class Behaviour : Component
    {
    }
}
