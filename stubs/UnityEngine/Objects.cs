// Stand-in for the Unity engine's object model: objects, components, the transform hierarchy,
// time, logging, keys and layers. Written for this project; Host.cs runs the frames.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public class Object {
        public string name;
        internal bool destroyed;

        /// <summary>As in the engine, a destroyed object equals null.</summary>
        public static bool operator ==(Object a, Object b) {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        /// <summary>
        /// Equals compares references only, so a destroyed object's Equals(null) is false here.
        /// Unity's Equals treats a destroyed object as equal to null, as == does.
        /// </summary>
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return base.GetHashCode(); }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj) { Host.destroyQueue.Add(obj); }

        public static T Instantiate<T>(T original) where T : Object { return Host.Instantiate(original); }

        public static T FindObjectOfType<T>() where T : Object {
            var all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }

        /// <summary>
        /// Only components are matched, so FindObjectsOfType&lt;GameObject&gt; finds nothing in
        /// this stub. Unity returns the scene's GameObjects for that call.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object {
            var found = new List<T>();
            foreach (var go in Host.scene)
                foreach (var c in go.components)
                    if (c is T t)
                        found.Add(t);
            return found.ToArray();
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
    }

    public class MonoBehaviour : Component {
        internal bool started;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SelectionBaseAttribute : Attribute { }

    public class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        public int layer;
        public Transform transform { get; }

        /// <summary>A new object is in the scene; Host.Prefab keeps one out of it.</summary>
        public GameObject(string name) {
            this.name = name;
            transform = AddComponent<Transform>();
            Host.scene.Add(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        internal Component AddComponent(Type type) {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            Host.Changed();
            return c;
        }

        public T GetComponent<T>() {
            foreach (var c in components)
                if (c is T t)
                    return t;
            return default(T);
        }

        /// <summary>This object's components first, then its children's, depth first.</summary>
        public T GetComponentInChildren<T>() {
            var all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : default(T);
        }

        public T GetComponentInParent<T>() {
            for (var t = transform; t != null; t = t.parent) {
                var c = t.gameObject.GetComponent<T>();
                if (c != null)
                    return c;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>() {
            var found = new List<T>();
            Collect(found);
            return found.ToArray();
        }

        void Collect<T>(List<T> found) {
            foreach (var c in components)
                if (c is T t)
                    found.Add(t);
            foreach (var child in transform.children)
                child.gameObject.Collect(found);
        }

        public static GameObject Find(string name) { return Host.scene.Find(go => go.name == name); }
    }

    /// <summary>A child follows its parent's position, rotation and scale.</summary>
    public class Transform : Component {
        /// <summary>Counts every change of any transform, so colliders know when to measure again.</summary>
        internal static int changes;
        Vector3 pos, scale = new Vector3(1, 1, 1);
        Quaternion rot = Quaternion.identity;
        Transform parentTransform;

        public Vector3 localPosition { get { return pos; } set { pos = value; changes++; } }
        public Quaternion localRotation { get { return rot; } set { rot = value; changes++; } }
        public Vector3 localScale { get { return scale; } set { scale = value; changes++; } }
        internal readonly List<Transform> children = new List<Transform>();

        /// <summary>Setting the parent keeps the world position and rotation.</summary>
        public Transform parent {
            get { return parentTransform; }
            // Only world position and rotation are kept. Unity's parent setter also adjusts
            // localScale to keep the world scale, which this stub leaves as it was.
            set {
                var pos = position;
                var rot = rotation;
                if (parentTransform is object)
                    parentTransform.children.Remove(this);
                parentTransform = value;
                if (value is object)
                    value.children.Add(this);
                position = pos;
                rotation = rot;
            }
        }

        public Vector3 position {
            get { return parent == null ? localPosition : parent.TransformPoint(localPosition); }
            set { localPosition = parent == null ? value : parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }

        internal Vector3 lossyScale { get { return parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        internal Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }

        internal Vector3 InverseTransformPoint(Vector3 p) {
            var local = Quaternion.Inverse(rotation) * (p - position);
            var s = lossyScale;
            return new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
        }
    }

    public static class Time {
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Debug {
        public static void LogError(object message) { Console.WriteLine(message); }
    }

    /// <summary>
    /// Only F5 is defined, unlike Unity's full key list, so parsing any other key name fails.
    /// </summary>
    public enum KeyCode { F5 }

    public static class Input {
        internal static readonly HostState keys = new HostState();
        public static bool GetKeyDown(KeyCode key) { return keys.Get(key.ToString()) > 0 && keys.Changed(key.ToString()); }
    }

    /// <summary>State the host sets between frames (keys, pads); a change counts in the next frame.</summary>
    internal class HostState {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        readonly Dictionary<string, int> changedIn = new Dictionary<string, int>();

        public void Set(string key, float value) {
            if (Get(key) == value)
                return;
            values[key] = value;
            changedIn[key] = Time.frameCount + 1;
        }

        public float Get(string key) { return values.TryGetValue(key, out var v) ? v : 0; }
        public bool Changed(string key) { return changedIn.TryGetValue(key, out var f) && f == Time.frameCount; }

        public void Clear() {
            values.Clear();
            changedIn.Clear();
        }
    }

    /// <summary>Each name gets a fixed user layer, 8 on, in the order first asked.</summary>
    public static class LayerMask {
        static readonly Dictionary<string, int> layers = new Dictionary<string, int>();

        public static int NameToLayer(string layerName) {
            // An unknown name gets the next free layer, counting from 8 in the order first asked
            // (the first name gets 8, the second 9). Unity instead returns -1 for a name not set
            // up in its layer settings.
            if (!layers.TryGetValue(layerName, out var layer))
                layers[layerName] = layer = 8 + layers.Count;
            return layer;
        }

        public static int GetMask(params string[] layerNames) {
            int mask = 0;
            foreach (var n in layerNames)
                mask |= 1 << NameToLayer(n);
            return mask;
        }
    }
}
