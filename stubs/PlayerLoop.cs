// Stand-in for the Unity engine's player loop: the frames the host advances (a fixed time step:
// physics, coroutines waiting on WaitForFixedUpdate, Start and Update, coroutines waiting a
// frame, then deferred destruction), Instantiate's cloning and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>A running coroutine, as StartCoroutine hands it out for StopCoroutine.</summary>
    public sealed class Coroutine { internal MonoBehaviour owner; internal IEnumerator body; internal bool waitsFixed; internal int since; }

    public static class PlayerLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> doomed = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static int frameCount;

        /// <summary>Advances one frame of Time.fixedDeltaTime.</summary>
        public static void Frame()
        {
            frameCount++;
            Time.time += Time.fixedDeltaTime;
            Physics.Step(Time.fixedDeltaTime);
            Resume(true);
            foreach (MonoBehaviour b in Behaviours()) if (!b.started && Runs(b)) { b.started = true; Send(b, "Start"); }
            // Every frame here is one fixed step, and FixedUpdate and LateUpdate are never sent.
            // Unity sends both, and it may run several fixed steps in a frame or none.
            foreach (MonoBehaviour b in Behaviours()) if (b.started && Runs(b)) Send(b, "Update");
            Resume(false);
            foreach (var entry in doomed.ToArray())
                if (entry.at <= Time.time + 1e-4f) { doomed.Remove(entry); DestroyNow(entry.obj); }
        }

        public static void Run(float seconds)
        {
            for (int i = (int)Math.Round(seconds / Time.fixedDeltaTime); i > 0; i--) Frame();
        }

        /// <summary>Drops every object, routine and game service, so that a new run starts from nothing. Time goes on.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects) { go.destroyed = true; foreach (Component c in go.components) c.destroyed = true; }
            objects.Clear();
            routines.Clear();
            doomed.Clear();
            DM.ContentDatabase.instance = null;
            Unity.Entities.World.Active = new Unity.Entities.World();
            Landfall.TABS.ServiceLocator.services.Clear();
        }

        static bool Runs(MonoBehaviour b) => !b.destroyed && b.enabled && b.go.activeInHierarchy;

        static List<MonoBehaviour> Behaviours()
        {
            var all = new List<MonoBehaviour>();
            foreach (GameObject go in objects.ToArray()) if (go.activeInHierarchy) foreach (Component c in go.components) if (c is MonoBehaviour b) all.Add(b);
            return all;
        }

        static void Send(MonoBehaviour b, string message)
        {
            Type type = b.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, message)] = method;
            }
            // An exception thrown by a message escapes Frame and stops the loop here, while Unity
            // logs it and goes on with the other behaviours.
            method?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator body)
        {
            var r = new Coroutine { owner = owner, body = body };
            routines.Add(r);
            Step(r);
            return r;
        }

        internal static void StopRoutine(Coroutine r) => routines.Remove(r);

        static void Resume(bool fixedStep)
        {
            foreach (Coroutine r in routines.ToArray()) if (r.waitsFixed == fixedStep && r.since < frameCount && routines.Contains(r)) Step(r);
        }

        static void Step(Coroutine r)
        {
            if (r.owner == null || !r.owner.go.activeInHierarchy || !r.body.MoveNext()) { routines.Remove(r); return; }
            // Any yield other than WaitForFixedUpdate resumes after one frame, including
            // WaitForSeconds and a nested routine. Unity waits the given time, or until the nested
            // routine finishes.
            r.waitsFixed = r.body.Current is WaitForFixedUpdate;
            r.since = frameCount;
        }

        internal static void Wake(GameObject root)
        {
            foreach (MonoBehaviour b in root.GetComponentsInChildren<MonoBehaviour>(false))
                if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
        }

        internal static void DestroyAt(Object obj, float delay)
        {
            if (obj != null) doomed.Add((obj, Time.time + delay));
        }

        /// <summary>OnDisable, then OnDestroy, on every awoken behaviour that goes; then the objects count as null.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj == null || obj.dying) return;
            obj.dying = true;
            var parts = new List<Object>();
            if (obj is GameObject go)
            {
                foreach (Transform t in go.GetComponentsInChildren<Transform>(true)) { parts.Add(t.go); parts.AddRange(t.go.components); }
                if (!ReferenceEquals(go.transform.parent, null)) go.transform.parent.children.Remove(go.transform);
            }
            else parts.Add(obj);
            foreach (Object part in parts) if (part is MonoBehaviour b && b.awoken && b.enabled && b.go.activeInHierarchy) Send(b, "OnDisable");
            foreach (Object part in parts) if (part is MonoBehaviour b && b.awoken) Send(b, "OnDestroy");
            foreach (Object part in parts)
            {
                part.destroyed = part.dying = true;
                if (part is GameObject g) objects.Remove(g);
                else if (part is Component c && !(obj is GameObject)) c.go.components.Remove(c);
            }
        }

        /// <summary>
        /// Clones the hierarchy under parent, keeping local position, rotation and scale. Public fields
        /// are copied as the engine serializes them: arrays, lists and [Serializable] classes are copied,
        /// references into the cloned hierarchy point at the clones, others stay, and a UnityEvent keeps
        /// its persistent calls only. The clone wakes when it is active in the hierarchy.
        /// </summary>
        internal static GameObject Clone(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(original, parent, map);
            foreach (var pair in map) if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
            if (copy.activeInHierarchy) Wake(copy);
            return copy;
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            // Every clone keeps its source's name here, while Unity appends (Clone) to the name of
            // the instantiated root.
            var go = new GameObject(source.name) { activeSelf = source.activeSelf };
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components) if (!(c is Transform)) map[c] = go.AddRaw(c.GetType());
            foreach (Transform child in source.transform.children) CopyTree(child.go, go.transform, map);
            return go;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            // Only public fields are copied here, while Unity also copies non-public fields marked
            // with SerializeField.
            for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly) f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object clone) ? clone : o;
                case UnityEvent e: return e.CopyPersistent(map);
                case Array a:
                    Array array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(CopyValue(a.GetValue(i), map), i);
                    return array;
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) list.Add(CopyValue(item, map));
                return list;
            }
            // Values of other types, such as dictionaries or classes without [Serializable], are
            // shared with the original here. Unity does not copy fields it cannot serialize and
            // leaves them as the clone's constructor sets them.
            if (type.IsValueType || type.Assembly == typeof(object).Assembly || !type.IsDefined(typeof(SerializableAttribute), false)) return value;
            object copy = Activator.CreateInstance(type, true);
            CopyFields(value, copy, map);
            return copy;
        }
    }
}
