// Stand-in for Unity's GameObject and Component: activation, AddComponent ([RequireComponent]), GetComponent(s) lookups, primitives.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    /// <summary>
    /// Unity's enum also has Capsule (1), Plane (4) and Quad (5). Only these three exist here.
    /// </summary>
    public enum PrimitiveType { Sphere = 0, Cylinder = 2, Cube = 3 }

    public sealed class GameObject : Object
    {
        static readonly Dictionary<Type, ConstructorInfo> ctors = new();
        internal readonly List<Component> m_Comps = new(4);
        internal Transform m_T;
        internal bool m_Self = true, m_ActiveH = true, m_Ddol;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            m_Name = name ?? "";
            m_T = (Transform)AddRaw(typeof(Transform));
            Engine.Register(this);
        }

        public Transform transform => m_T;
        public bool activeSelf => m_Self;
        public bool activeInHierarchy => m_ActiveH && !m_Destroyed;
        /// <summary>
        /// Any string is accepted here. Unity throws when the tag is not defined in the tag
        /// manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is accepted here. Unity only allows layers 0 to 31 and logs an error for any
        /// other value.
        /// </summary>
        public int layer { get; set; }

        public void SetActive(bool value)
        {
            if (m_Self == value || m_Dying) return;
            m_Self = value;
            m_T.UpdateActive();
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            Primitives.Build(go, type);
            return go;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        internal Component AddComponent(Type type)
        {
            if (m_Dying) return null;
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (r.m_Type0 != null && !r.m_Type0.IsAbstract && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(type) != null)
            {
                Debug.LogError("Can't add component '" + type.Name + "' to " + m_Name + " because such a component is already added to the game object!");
                return null;
            }
            var c = AddRaw(type);
            Engine.Refresh(c);
            return c;
        }

        // Creates the component with gameObject set before its constructor runs; no messages.
        internal Component AddRaw(Type type)
        {
            if (!ctors.TryGetValue(type, out var ctor))
                ctors[type] = ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                    ?? throw new ArgumentException(type + " has no parameterless constructor");
            var c = (Component)RuntimeHelpers.GetUninitializedObject(type);
            c.m_GO = this;
            m_Comps.Add(c);
            try { ctor.Invoke(c, null); }
            catch (TargetInvocationException e) { m_Comps.Remove(c); ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            Engine.Added(c);
            return c;
        }

        internal Component GetComponent(Type type)
        {
            foreach (var c in m_Comps) if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>()
        {
            foreach (var c in m_Comps) if (c is T t && !c.m_Destroyed) return t;
            return default;
        }

        internal static void Collect<T>(Transform t, List<T> into, bool inactive, bool first)
        {
            if (!inactive && !t.m_GO.m_ActiveH) return;
            foreach (var c in t.m_GO.m_Comps) if (c is T x && !c.m_Destroyed) { into.Add(x); if (first) return; }
            foreach (var k in t.m_Kids) { Collect(k, into, inactive, first); if (first && into.Count > 0) return; }
        }
    }

    public class Component : Object
    {
        internal GameObject m_GO;
        internal bool m_Awoken, m_Live, m_Started;
        internal Msgs m_Msgs;
        internal Action m_Update, m_Late, m_Fixed, m_GUI;

        public GameObject gameObject => m_GO;
        public Transform transform => m_GO.m_T;

        public T GetComponent<T>() => m_GO.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) { component = m_GO.GetComponent<T>(); return component != null; }
        public T GetComponentInChildren<T>() { var l = new List<T>(1); GameObject.Collect(transform, l, false, true); return l.Count > 0 ? l[0] : default; }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); GameObject.Collect(transform, l, includeInactive, false); return l.ToArray(); }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t is not null; t = t.m_Parent)
                if (t.m_GO.m_ActiveH) foreach (var c in t.m_GO.m_Comps) if (c is T x && !c.m_Destroyed) return x;
            return default;
        }
    }
}
