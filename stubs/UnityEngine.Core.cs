// Stand-in for the Unity engine's object model: Object (with destroyed objects equal to null),
// GameObject, Component, Behaviour, MonoBehaviour and Transform, with the members the plug-in and
// the other stand-ins call. PlayerLoop.cs runs their frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum HideFlags { DontUnloadUnusedAsset = 32, DontSave = 52 }

    public class Object
    {
        internal bool destroyed, dying;
        public virtual string name { get; set; }
        public HideFlags hideFlags;

        static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        /// <summary>
        /// Unity's Equals also counts a destroyed object as equal to null. Here Equals compares
        /// references only, so only == and != treat destroyed objects as null.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name;

        /// <summary>Clones the whole hierarchy of a GameObject under parent, as PlayerLoop.Clone describes.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)(Object)PlayerLoop.Clone((GameObject)(Object)original, parent);
        public static void Destroy(Object obj) => PlayerLoop.DestroyAt(obj, 0f);
        public static void Destroy(Object obj, float t) => PlayerLoop.DestroyAt(obj, t);
        public static void DestroyImmediate(Object obj) => PlayerLoop.DestroyNow(obj);
        /// <summary>The stand-in loads no scenes, so nothing is ever unloaded.</summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>Components on live, active GameObjects only.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in PlayerLoop.objects) if (go.activeInHierarchy) foreach (Component c in go.components) if (c is T t) found.Add(t);
            return found.ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
        public Component GetComponentInParent(Type type)
        {
            // Inactive GameObjects are searched too, where Unity's GetComponentInParent skips them
            // by default.
            for (Transform t = transform; !ReferenceEquals(t, null); t = t.parent)
                foreach (Component c in t.go.components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field, so changing it sends no OnEnable or OnDisable, unlike Unity.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        /// <summary>Runs the routine to its first yield now; PlayerLoop resumes it.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.StartRoutine(this, routine);
        public void StopCoroutine(Coroutine routine) => PlayerLoop.StopRoutine(routine);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)AddRaw(typeof(Transform));
            PlayerLoop.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (ReferenceEquals(transform.parent, null) || transform.parent.go.activeInHierarchy);

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            activeSelf = value;
            // Only activation wakes behaviours here, and it sends Awake alone. OnEnable is never
            // sent and deactivating sends no OnDisable, unlike Unity.
            if (!was && activeInHierarchy) PlayerLoop.Wake(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            Component c = AddRaw(componentType);
            if (activeInHierarchy) PlayerLoop.Wake(this);
            return c;
        }

        internal Component AddRaw(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T t) return t;
            return default;
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }
        static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.go.activeInHierarchy) return;
            foreach (Component c in t.go.components) if (c is T x) found.Add(x);
            foreach (Transform child in t.children) Collect(child, includeInactive, found);
        }
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentT;
        Vector3 localPos, localScl = Vector3.one;
        Quaternion localRot = Quaternion.identity;

        public Transform parent => parentT;
        public Transform root => ReferenceEquals(parentT, null) ? this : parentT.root;
        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value; }
        public Vector3 localScale { get => localScl; set => localScl = value; }
        public Vector3 lossyScale => ReferenceEquals(parentT, null) ? localScl : Vector3.Scale(parentT.lossyScale, localScl);
        public Vector3 position
        {
            get => ReferenceEquals(parentT, null) ? localPos : parentT.TransformPoint(localPos);
            set => localPos = ReferenceEquals(parentT, null) ? value : parentT.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => ReferenceEquals(parentT, null) ? localRot : parentT.rotation * localRot;
            set => localRot = ReferenceEquals(parentT, null) ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);
        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position), scale = lossyScale;
            return new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
        }

        public Transform Find(string childName)
        {
            // Only direct children are matched by name, where Unity's Find also follows paths
            // separated by slashes.
            foreach (Transform child in children) if (child.name == childName) return child;
            return null;
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            if (!ReferenceEquals(parentT, null)) parentT.children.Remove(this);
            parentT = newParent;
            if (!ReferenceEquals(newParent, null)) newParent.children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
        }
    }

    /// <summary>Yielded by a coroutine to resume after the next physics step.</summary>
    public sealed class WaitForFixedUpdate { }
}
