// Stand-in for the Unity engine's player loop and scene loading. Not the engine: the host (the
// example or a test) registers scenes built in code, starts one and steps frames here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public static class Host {
        public const float FrameTime = 1 / 60f;
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static string activeScene, pendingScene;
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static List<Collider> colliders;

        public static void AddScene(string name, Action build) { scenes[name] = build; }

        /// <summary>Clears time, keys and pads and loads the scene at once.</summary>
        public static void Start(string name) {
            Time.frameCount = 0;
            Input.keys.Clear();
            XboxCtrlrInput.XCI.pads.Clear();
            Load(name);
        }

        /// <summary>Keeps an object and its children out of the scene, as a prefab.</summary>
        public static void Prefab(GameObject go) {
            foreach (var t in go.GetComponentsInChildren<Transform>())
                scene.Remove(t.gameObject);
            Changed();
        }

        public static void SetKey(KeyCode key, bool down) { Input.keys.Set(key.ToString(), down ? 1 : 0); }

        /// <summary>Start for new behaviours, FixedUpdate, a physics step, Update, LateUpdate, then
        /// destroys and a pending scene load.</summary>
        public static void Frame() {
            // FixedUpdate runs exactly once per frame with the same 1/60 s step, whereas Unity
            // runs it zero or more times per frame on its own fixed timestep. Awake and OnEnable
            // are never called here, unlike Unity, which calls Awake when a component is created.
            Time.frameCount++;
            Time.deltaTime = FrameTime;
            var behaviours = scene.SelectMany(go => go.components).OfType<MonoBehaviour>().ToList();
            foreach (var b in behaviours) {
                if (!b.started) {
                    b.started = true;
                    Call(b, "Start");
                }
            }
            foreach (var b in behaviours)
                Call(b, "FixedUpdate");
            Physics.Step(FrameTime);
            foreach (var b in behaviours)
                Call(b, "Update");
            foreach (var b in behaviours)
                Call(b, "LateUpdate");
            while (destroyQueue.Count > 0) {
                var obj = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                if (obj.destroyed)
                    continue;
                if (obj is GameObject go) {
                    DestroyTree(go);
                } else if (obj is Component c) {
                    Call(c, "OnDestroy");
                    c.destroyed = true;
                    c.gameObject.components.Remove(c);
                } else {
                    obj.destroyed = true;
                }
                Changed();
            }
            if (pendingScene != null)
                Load(pendingScene);
        }

        /// <summary>Lifecycle methods are found by name, public or not.</summary>
        internal static void Call(Component c, string method, params object[] args) {
            var key = (c.GetType(), method);
            if (!methods.TryGetValue(key, out var m))
                methods[key] = m = c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null)
                m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        static void DestroyTree(GameObject go) {
            foreach (var child in go.transform.children.ToArray())
                DestroyTree(child.gameObject);
            foreach (var c in go.components.ToArray()) {
                Call(c, "OnDestroy");
                c.destroyed = true;
            }
            go.destroyed = true;
            scene.Remove(go);
            if (go.transform.parent is object)
                go.transform.parent.children.Remove(go.transform);
        }

        static void Load(string name) {
            pendingScene = null;
            foreach (var go in scene.ToArray())
                if (!go.destroyed && go.transform.parent == null)
                    DestroyTree(go);
            scene.Clear();
            destroyQueue.Clear();
            activeScene = name;
            scenes[name]();
            Changed();
        }

        internal static void Changed() { colliders = null; }

        internal static List<Collider> Colliders() {
            return colliders ?? (colliders = scene.SelectMany(go => go.components).OfType<Collider>().ToList());
        }

        /// <summary>Copies the object with its children and components into the scene; public
        /// fields are copied, and references inside the copied tree point at the copies.</summary>
        internal static T Instantiate<T>(T original) where T : Object {
            // Only public instance fields are copied, including ones Unity would not serialize,
            // while private [SerializeField] fields keep their defaults, unlike Unity. The copy
            // also keeps the original's name, where Unity appends "(Clone)".
            var map = new Dictionary<Object, Object>();
            Copy(original is Component c ? c.gameObject : original as GameObject, null, map);
            foreach (var pair in map) {
                if (!(pair.Key is Component from) || from is Transform)
                    continue;
                foreach (var field in from.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)) {
                    var value = field.GetValue(from);
                    field.SetValue(pair.Value, value is Object o && map.TryGetValue(o, out var copy) ? copy : value);
                }
            }
            return (T)map[original];
        }

        static void Copy(GameObject from, Transform parent, Dictionary<Object, Object> map) {
            var to = new GameObject(from.name) { layer = from.layer };
            map[from] = to;
            map[from.transform] = to.transform;
            to.transform.parent = parent;
            to.transform.localPosition = from.transform.localPosition;
            to.transform.localRotation = from.transform.localRotation;
            to.transform.localScale = from.transform.localScale;
            foreach (var c in from.components)
                if (!(c is Transform))
                    map[c] = to.AddComponent(c.GetType());
            foreach (var child in from.transform.children)
                Copy(child.gameObject, to.transform, map);
        }
    }
}

namespace UnityEngine.SceneManagement {
    public struct Scene {
        public string name;
    }

    public static class SceneManager {
        /// <summary>Takes effect at the end of the frame.</summary>
        public static void LoadScene(string sceneName) { Host.pendingScene = sceneName; }
        public static Scene GetActiveScene() { return new Scene { name = Host.activeScene }; }
    }
}
