// Stand-in for Unity's object model (Object, GameObject, Component, Behaviour, MonoBehaviour,
// ScriptableObject, Transform): plain code written from what the game calls; no part of the game.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }

        // A destroyed object compares equal to null, as in the engine.
        static bool Dead(Object o) => (object)o == null || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other ? this == other : o == null && destroyed;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name;

        /// <summary>Destroys at the end of the frame.</summary>
        public static void Destroy(Object obj) { if (obj != null) StandIn.QueueDestroy(obj); }
        public static void DontDestroyOnLoad(Object obj) => StandIn.DontDestroyOnLoad(obj);

        public static T Instantiate<T>(T original) where T : Object => StandIn.Instantiate(original, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            StandIn.Instantiate(original, position, rotation);

        public static T FindFirstObjectByType<T>() where T : Object => StandIn.Find<T>().FirstOrDefault();
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => StandIn.Find<T>().ToArray();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T { name = typeof(T).Name };
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Scene.Data home;
        bool active = true;

        public Transform transform { get; }
        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("GameObject") { }
        public GameObject(string name) : this(name, StandIn.CreationScene) { }

        internal GameObject(string name, Scene.Data scene)
        {
            this.name = name;
            home = scene;
            transform = new Transform();
            Attach(transform);
            StandIn.Register(this);
        }

        internal void Attach(Component c) { c.go = this; components.Add(c); }

        public bool activeSelf => active;
        public bool activeInHierarchy =>
            !destroyed && active && (transform.parent == null ? home != null && home.loaded : transform.parent.gameObject.activeInHierarchy);
        public Scene scene => new Scene(transform.root.gameObject.home);

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            StandIn.Sync(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            StandIn.Sync(this);
            return c;
        }

        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, found, includeInactive);
            return found.ToArray();
        }

        static void Collect<T>(Transform t, List<T> found, bool includeInactive)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            found.AddRange(t.gameObject.GetComponents<T>());
            foreach (Transform child in t.children) Collect(child, found, includeInactive);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public string tag => go.tag;

        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);

        /// <summary>A copy for Instantiate; the engine fixes owner and references afterwards.</summary>
        internal virtual Component CloneComponent() => (Component)MemberwiseClone();
    }

    public class Behaviour : Component
    {
        bool on = true;
        public bool enabled
        {
            get => on;
            set { if (on == value) return; on = value; if (go != null) StandIn.Sync(go); }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, live, started;
        internal readonly List<Coroutine> routines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) => StandIn.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopAllCoroutines() { foreach (Coroutine c in routines) c.done = true; routines.Clear(); }

        // Instantiate copies only serialized fields, as the engine does; the rest keep their
        // initialisers.
        internal override Component CloneComponent()
        {
            var copy = (MonoBehaviour)Activator.CreateInstance(GetType(), true);
            foreach (var f in StandIn.SerializedFields(GetType())) f.SetValue(copy, f.GetValue(this));
            copy.enabled = enabled;
            return copy;
        }
    }

    public class Transform : Component
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => parentT; set => SetParent(value); }
        public Transform root => parentT == null ? this : parentT.root;

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 p = position;
            Quaternion r = rotation;
            Scene.Data scene = root.gameObject.home;
            parentT?.children.Remove(this);
            parentT = newParent;
            newParent?.children.Add(this);
            // An object taken off its parent stays in the parent's scene.
            if (newParent == null) gameObject.home = scene;
            if (worldPositionStays) { position = p; rotation = r; }
            StandIn.Sync(gameObject);
        }

        public Vector3 position
        {
            get => parentT == null ? localPosition : parentT.TransformPoint(localPosition);
            set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentT == null ? localRotation : parentT.rotation * localRotation;
            set => localRotation = (parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value).Normalized();
        }

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentT == null ? local : parentT.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = (parentT == null ? p : parentT.InverseTransformPoint(p)) - localPosition;
            local = Quaternion.Inverse(localRotation) * local;
            return new Vector3(local.x / localScale.x, local.y / localScale.y, local.z / localScale.z);
        }

        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t.parentT)
                if (t == other) return true;
            return false;
        }

        internal int Depth => parentT == null ? 0 : parentT.Depth + 1;
    }
}
