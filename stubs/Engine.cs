// Stand-in for the Unity player loop: objects, scenes, frames, coroutines and timers.
// It is not Unity; it runs the game's scripts the way the Unity player calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static double now;
        static List<Object> destroyQueue = new List<Object>();
        static string pendingScene;
        static bool loading;
        static List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
        static List<Routine> routines = new List<Routine>();
        static List<KeyValuePair<double, Action>> timers = new List<KeyValuePair<double, Action>>();
        static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        /// <summary>The builders of the scenes, by scene name: each makes what that scene file holds.</summary>
        public static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        public static string sceneName = "";
        /// <summary>Exceptions thrown by the scripts: printed and kept, as the Unity console does.</summary>
        public static List<Exception> errors = new List<Exception>();

        class Routine { public MonoBehaviour owner; public IEnumerator it; public double due; public bool stopped; }

        /// <summary>Forgets every object, scene, coroutine and input: a fresh player.</summary>
        public static void Reset()
        {
            objects.Clear(); destroyQueue.Clear(); pendingAwake.Clear(); routines.Clear(); timers.Clear(); errors.Clear();
            pendingScene = null; loading = false; now = 0; sceneName = "";
            SceneManager.sceneLoaded = null;
            PlayerPrefs.values = null;
            Input.down = false;
            Screen.width = 1080; Screen.height = 1920;
            Advertisements.Advertisement.initialized = false;
            Networking.GameServer.Disconnect();
            Networking.GameServer.online = true;
        }

        /// <summary>Runs a builder as a scene load does: Awake runs after it, on all it added.</summary>
        public static void Build(Action build)
        {
            loading = true;
            try { build(); } finally { loading = false; }
            var awake = pendingAwake.ToList();
            pendingAwake.Clear();
            foreach (var mb in awake) if (!mb.destroyed && !mb.gameObject.prefab) Awake(mb);
        }

        /// <summary>Takes a built object (and its children) out of the scene: a prefab, only copied by Instantiate.</summary>
        public static GameObject Prefab(GameObject go)
        {
            go.prefab = true;
            objects.Remove(go);
            foreach (var child in go.transform.children) Prefab(child.gameObject);
            return go;
        }

        public static IEnumerable<T> Live<T>() where T : class
        {
            foreach (var go in objects.ToList())
                if (!go.destroyed)
                    foreach (var c in go.components.ToList())
                        if (c is T t && !c.destroyed) yield return t;
        }

        public static void Tap(float x, float y)
        {
            Input.mousePosition = new Vector3(x * Screen.width, y * Screen.height, 0);
            Input.down = true;
        }

        /// <summary>Runs the action after that many seconds of game time.</summary>
        public static void After(float seconds, Action action)
        {
            timers.Add(new KeyValuePair<double, Action>(now + Math.Max(seconds, 1e-6), action));
        }

        /// <summary>One fixed step: Start, FixedUpdate, Update, coroutines, timers, animations, then destroys and scene loads.</summary>
        public static void Frame()
        {
            // Each Frame advances time by one fixedDeltaTime and calls Start, FixedUpdate and
            // Update once each, whereas Unity runs Update once per rendered frame and FixedUpdate
            // zero or more times between them.
            now += Time.fixedDeltaTime;
            var behaviours = Live<MonoBehaviour>().ToList();
            foreach (var mb in behaviours)
                if (!mb.started && Runs(mb)) { mb.started = true; Call(mb, "Start"); }
            foreach (var mb in behaviours) if (mb.started && Runs(mb)) Call(mb, "FixedUpdate");
            foreach (var mb in behaviours) if (mb.started && Runs(mb)) Call(mb, "Update");
            foreach (var r in routines.ToList())
            {
                if (r.stopped) continue;
                // Here only a destroyed owner stops its coroutines; Unity also stops them when the
                // owner's GameObject is deactivated.
                if (r.owner.destroyed) { r.stopped = true; routines.Remove(r); continue; }
                if (r.due <= now + 1e-7) Step(r);
            }
            foreach (var t in timers.ToList())
                if (t.Key <= now + 1e-7) { timers.Remove(t); Guard(t.Value); }
            foreach (var a in Live<Animation>().ToList()) a.Advance();
            Input.down = false;
            Flush();
        }

        static bool Runs(MonoBehaviour mb) => mb.enabled && mb.gameObject.activeInHierarchy && !mb.destroyed;

        /// <summary>The end of a frame: destroys take effect, then a scene load asked for.</summary>
        public static void Flush()
        {
            while (destroyQueue.Count > 0 || pendingScene != null)
            {
                var queue = destroyQueue.ToList();
                destroyQueue.Clear();
                foreach (var o in queue) DestroyNow(o);
                if (destroyQueue.Count > 0 || pendingScene == null) continue;
                string name = pendingScene;
                pendingScene = null;
                foreach (var go in objects.ToList())
                    if (!go.destroyed && !Root(go).keep) DestroyNow(go);
                if (!scenes.ContainsKey(name)) throw new ArgumentException("no scene named " + name);
                sceneName = name;
                Build(scenes[name]);
                SceneManager.Loaded(new Scene(name));
            }
        }

        internal static void LoadScene(string name) => pendingScene = name;

        internal static GameObject Root(GameObject go)
        {
            while (go.transform.parent != null) go = go.transform.parent.gameObject;
            return go;
        }

        internal static void Added(Component c)
        {
            if (!(c is MonoBehaviour mb) || c.gameObject.prefab) return;
            // Awake runs here even when the object is inactive, unlike Unity, which waits until
            // the object is first activated.
            if (loading) pendingAwake.Add(mb); else Awake(mb);
        }

        static void Awake(MonoBehaviour mb)
        {
            if (mb.awoken) return;
            mb.awoken = true;
            Call(mb, "Awake");
        }

        internal static void Destroy(Object o)
        {
            if (!o.destroyed && !destroyQueue.Contains(o)) destroyQueue.Add(o);
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToList()) DestroyNow(c);
                go.destroyed = true;
                objects.Remove(go);
                go.transform.parent = null;
            }
            else if (o is Component c)
            {
                // Only OnDestroy is sent here; Unity first sends OnDisable to an enabled behaviour
                // on an active object.
                if (c is MonoBehaviour mb) Call(mb, "OnDestroy");
                c.destroyed = true;
                if (!(c is Transform)) c.gameObject.components.Remove(c);
            }
        }

        internal static Object Clone(Object original)
        {
            if (original is Component comp) return ((GameObject)Clone(comp.gameObject)).GetComponent(comp.GetType());
            var copies = new List<MonoBehaviour>();
            var go = Copy((GameObject)original, null, copies);
            go.name = original.name + "(Clone)";
            foreach (var mb in copies) Added(mb);
            return go;
        }

        static GameObject Copy(GameObject src, Transform parent, List<MonoBehaviour> copies)
        {
            var go = new GameObject(src.name) { tag = src.tag, active = src.active };
            go.transform.parent = parent;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            ((RectTransform)go.transform).sizeDelta = ((RectTransform)src.transform).sizeDelta;
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var copy = c.Copy();
                copy.gameObject = go;
                go.components.Add(copy);
                if (copy is MonoBehaviour mb) { mb.awoken = mb.started = false; copies.Add(mb); }
            }
            foreach (var child in src.transform.children) Copy(child.gameObject, go.transform, copies);
            return go;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator it)
        {
            var r = new Routine { owner = owner, it = it };
            routines.Add(r);
            Step(r);
            return new Coroutine();
        }

        internal static void StopCoroutine(IEnumerator it)
        {
            foreach (var r in routines.Where(r => r.it == it).ToList()) { r.stopped = true; routines.Remove(r); }
        }

        static void Step(Routine r)
        {
            bool more = false;
            Guard(() => more = r.it.MoveNext());
            if (!more || r.stopped)
            {
                routines.Remove(r);
                return;
            }
            object y = r.it.Current;
            // Any yielded value other than WaitForSeconds waits one frame here, whereas Unity
            // waits for a yielded coroutine or IEnumerator to finish.
            r.due = now + Math.Max(y is WaitForSeconds w ? w.seconds : 0, 1e-6);
        }

        /// <summary>Calls a script's message (Awake, Start, an animation event...) if it has it.</summary>
        public static void Call(MonoBehaviour mb, string name)
        {
            var type = mb.GetType();
            string key = type.FullName + "." + name;
            if (!methods.TryGetValue(key, out var m))
                methods[key] = m = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (m == null) return;
            Guard(() => { var result = m.Invoke(mb, null); if (result is IEnumerator it) StartCoroutine(mb, it); });
        }

        /// <summary>Runs script code; what it throws is printed and kept in errors.</summary>
        public static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                errors.Add(e);
                Console.Error.WriteLine("error: " + e);
            }
        }
    }
}
