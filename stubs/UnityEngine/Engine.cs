// Stand-in for the Unity engine: the player loop (scene load, frame step, messages by reflection, coroutines, invokes, destroy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Drives the imitation engine in place of Unity's player loop: the host calls BeginScene,
    /// builds objects, calls LoadScene, and then calls Step once per frame, feeding touches and
    /// keys between steps. Every object, component, coroutine and pending invoke lives in static
    /// lists that Reset clears. Messages are found by reflection and cached by type and name. While
    /// a scene is building or objects are being cloned, Suppressed holds back enable, disable and
    /// activation messages.
    /// </summary>
    public static class Engine
    {
        internal sealed class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public double due;
        }

        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static bool building;
        internal static int cloning;
        static double fixedAccumulator;

        // While building a scene (or copying objects) no message is sent.
        internal static bool Suppressed { get { return building || cloning > 0; } }

        public static void BeginScene() { building = true; }

        public static void LoadScene()
        {
            building = false;
            // Unlike Unity, which calls each script's OnEnable right after that script's own
            // Awake, here every pending Awake runs before any OnEnable.
            MonoBehaviour[] pending = behaviours.Where(b => !b.awoken && b.gameObject.activeInHierarchy).ToArray();
            foreach (MonoBehaviour b in pending)
                if (!b.awoken && !b.destroyed && b.gameObject.activeInHierarchy)
                {
                    b.awoken = true;
                    Call(b, "Awake");
                }
            foreach (MonoBehaviour b in pending)
                if (b.awoken && !b.live && !b.destroyed && b.enabledField && b.gameObject.activeInHierarchy)
                {
                    b.live = true;
                    Call(b, "OnEnable");
                }
            ProcessDestroys();
        }

        public static void Step(float dt)
        {
            Time.BeginFrame(dt);
            Input.BeginFrame();
            StartPending();
            fixedAccumulator += Time.deltaTime;
            // Unlike Unity, nothing like maximumDeltaTime caps this loop, so one long dt runs as
            // many FixedUpdate steps as fit into it.
            while (Time.timeScale > 0f && fixedAccumulator >= Time.fixedDeltaTime - 1e-4)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.BeginFixed();
                try { CallAll("FixedUpdate"); }
                finally { Time.inFixed = false; }
            }
            StartPending();
            // There is no LateUpdate pass, so a LateUpdate method is never called, unlike in
            // Unity.
            CallAll("Update");
            RunCoroutines();
            RunInvokes();
            foreach (Animator a in components.OfType<Animator>().ToArray())
                a.Advance(Time.deltaTime);
            ProcessDestroys();
            Input.EndFrame();
        }

        public static void TouchDown(Vector2 p) { Input.Down(p); }
        public static void TouchMove(Vector2 p) { Input.Move(p); }
        public static void TouchUp() { Input.Up(); }
        public static void PressKey(KeyCode k) { Input.Press(k); }

        public static void Focus(bool focus)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.live && !b.destroyed)
                    Call(b, "OnApplicationFocus", focus, true);
        }

        public static void Quit()
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (!b.destroyed && b.gameObject.activeInHierarchy)
                    Call(b, "OnApplicationQuit");
        }

        public static void Reset()
        {
            foreach (GameObject go in gameObjects)
                go.destroyed = true;
            foreach (Component c in components)
                c.destroyed = true;
            gameObjects.Clear();
            components.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            toDestroy.Clear();
            building = false;
            cloning = 0;
            fixedAccumulator = 0;
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Reload();
        }

        internal static void Register(Component c)
        {
            components.Add(c);
            if (c is MonoBehaviour mb)
                behaviours.Add(mb);
        }

        internal static void Unregister(Component c)
        {
            components.Remove(c);
            if (c is MonoBehaviour mb)
                behaviours.Remove(mb);
        }

        // --- messages ---

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found))
                return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition);
            return methods[(type, name)] = found;
        }

        // Calls a message like Unity: an exception is logged and the loop goes on.
        internal static object Call(MonoBehaviour b, string name, object arg = null, bool withArg = false)
        {
            MethodInfo m = FindMethod(b.GetType(), name);
            if (m == null)
                return null;
            ParameterInfo[] ps = m.GetParameters();
            object[] args = null;
            if (ps.Length == 1)
            {
                Type pt = ps[0].ParameterType;
                args = new[] { arg ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
            }
            try
            {
                return m.Invoke(b, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
                return null;
            }
        }

        // Only behaviours running when the pass begins take part: one enabled during it waits for
        // the next frame, as in Unity.
        static void CallAll(string name)
        {
            foreach (MonoBehaviour b in behaviours.Where(b => b.live && b.started && !b.destroyed).ToArray())
                if (b.live && !b.destroyed && FindMethod(b.GetType(), name) != null)
                    Call(b, name);
        }

        static void StartPending()
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.live && !b.started && !b.destroyed)
                    CallStart(b);
        }

        static void CallStart(MonoBehaviour b)
        {
            b.started = true;
            if (Call(b, "Start") is IEnumerator routine)
                StartCoroutine(b, routine, null);
        }

        internal static void Wake(MonoBehaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            if (!b.live && !b.destroyed && b.enabledField && b.gameObject.activeInHierarchy)
            {
                b.live = true;
                Call(b, "OnEnable");
            }
        }

        internal static void EnabledChanged(MonoBehaviour b)
        {
            if (Suppressed || b.gameObject == null || b.destroyed)
                return;
            if (b.enabledField && b.awoken && !b.live && b.gameObject.activeInHierarchy)
            {
                b.live = true;
                Call(b, "OnEnable");
            }
            else if (!b.enabledField && b.live)
            {
                b.live = false;
                Call(b, "OnDisable");
            }
        }

        internal static void HierarchyActiveChanged(GameObject go, bool was)
        {
            if (Suppressed || was == go.activeInHierarchy)
                return;
            if (was)
                Deactivate(go);
            else
                Activate(go);
        }

        // Awake (first time) and OnEnable down the hierarchy, parents first.
        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour b && !b.destroyed && go.activeInHierarchy)
                    Wake(b);
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf && child.gameObject.activeInHierarchy)
                    Activate(child.gameObject);
        }

        // OnDisable down the hierarchy; coroutines of the deactivated objects stop.
        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour b)
                {
                    StopCoroutines(r => r.owner == b);
                    if (b.live)
                    {
                        b.live = false;
                        Call(b, "OnDisable");
                    }
                }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf && !child.gameObject.activeInHierarchy)
                    Deactivate(child.gameObject);
        }

        // --- coroutines and invokes ---

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null)
                return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine, name = name };
            coroutines.Add(c);
            MoveNext(c);
            return c;
        }

        static void MoveNext(Coroutine c)
        {
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e)
            {
                Debug.LogError(e);
                more = false;
            }
            if (!more)
            {
                c.done = true;
                coroutines.Remove(c);
                return;
            }
            c.waitFor = c.routine.Current;
            c.frame = Time.frameCount;
            if (c.waitFor is WaitForSeconds w)
                c.resumeAt = Time.timeD + w.seconds;
        }

        internal static void StopCoroutines(Predicate<Coroutine> match)
        {
            foreach (Coroutine c in coroutines.Where(c => match(c)).ToArray())
            {
                c.done = true;
                coroutines.Remove(c);
            }
        }

        static void RunCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done || c.frame >= Time.frameCount)
                    continue;
                if (c.waitFor is WaitForSeconds && Time.timeD + 1e-5 < c.resumeAt)
                    continue;
                // Only WaitForSeconds and an unfinished Coroutine hold a routine back. Any other
                // yielded value, including a bare IEnumerator that Unity would run as a nested
                // routine, simply resumes the routine on the next frame.
                if (c.waitFor is Coroutine sub && !sub.done)
                    continue;
                MoveNext(c);
            }
        }

        static void RunInvokes()
        {
            foreach (Invocation i in invokes.ToArray())
            {
                if (!invokes.Contains(i) || Time.timeD + 1e-5 < i.due)
                    continue;
                invokes.Remove(i);
                if (!i.owner.destroyed)
                    Call(i.owner, i.method);
            }
        }

        // --- destroy ---

        internal static void MarkDestroy(Object o)
        {
            if (o is Transform)
                Debug.LogError("Destroying the transform component is not permitted.");
            else if (!toDestroy.Contains(o))
                toDestroy.Add(o);
        }

        static void ProcessDestroys()
        {
            while (toDestroy.Count > 0)
            {
                Object o = toDestroy[0];
                toDestroy.RemoveAt(0);
                if (o.destroyed)
                    continue;
                if (o is GameObject go)
                    DestroyObject(go);
                else
                    DestroyComponent((Component)o);
            }
        }

        static void DestroyObject(GameObject go)
        {
            if (go.activeInHierarchy)
                Deactivate(go);
            DestroyTree(go);
            if (go.transform.parentField != null)
                go.transform.parentField.children.Remove(go.transform);
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToArray())
                DestroyTree(child.gameObject);
            foreach (Component c in go.components.ToArray())
                DestroyComponent(c);
            go.destroyed = true;
            gameObjects.Remove(go);
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour b)
            {
                StopCoroutines(r => r.owner == b);
                invokes.RemoveAll(i => i.owner == b);
                if (b.live)
                {
                    b.live = false;
                    Call(b, "OnDisable");
                }
                if (b.awoken)
                    Call(b, "OnDestroy");
            }
            c.destroyed = true;
            if (!(c is Transform))
                c.gameObject.components.Remove(c);
            Unregister(c);
        }
    }
}
