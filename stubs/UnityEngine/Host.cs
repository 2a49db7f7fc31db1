// Part of the stand-in for the Unity engine: the host that runs the player loop, driven by the start and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Host
    {
        internal sealed class Messages
        {
            private static readonly Dictionary<Type, Messages> Cache = new Dictionary<Type, Messages>();
            internal MethodInfo Awake, OnEnable, OnDisable, OnDestroy, Start, Update, FixedUpdate, LateUpdate, OnApplicationQuit;

            internal static Messages For(Type type)
            {
                if (Cache.TryGetValue(type, out Messages m)) return m;
                m = new Messages
                {
                    Awake = Find(type, "Awake", 0), OnEnable = Find(type, "OnEnable", 0), OnDisable = Find(type, "OnDisable", 0),
                    OnDestroy = Find(type, "OnDestroy", 0), Start = Find(type, "Start", 0), Update = Find(type, "Update", 0),
                    FixedUpdate = Find(type, "FixedUpdate", 0), LateUpdate = Find(type, "LateUpdate", 0),
                    OnApplicationQuit = Find(type, "OnApplicationQuit", 0)
                };
                Cache[type] = m;
                return m;
            }

            internal static MethodInfo Find(Type type, string name, int parameters)
            {
                for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
                    foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (method.Name == name && method.GetParameters().Length == parameters) return method;
                return null;
            }
        }

        internal static readonly List<GameObject> Roots = new List<GameObject>();
        internal static readonly List<Component> Components = new List<Component>();
        internal static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        internal static string ActiveScene = "";
        internal static string PendingScene;
        internal static bool Running, QuitRequested, PastEndOfFrame;
        internal static int Frame;
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<(Object target, float at)> Destroys = new List<(Object, float)>();
        private static float fixedTime;
        private static Button pointed, clicked;
        private static Dictionary<FieldInfo, object> initialStatics;

        // ---- what the start and the tests call ----

        public static void AddScene(string name, Action build) => Scenes[name] = build;

        // Begins a fresh run of the program at the named scene: a new world, time from zero, the game's
        // static fields back at their first values, PlayerPrefs read anew, then the start-up methods.
        // The frame count runs on, so no key press stamped in an earlier run falls due in this one.
        public static void Start(string scene)
        {
            foreach (GameObject go in AllGameObjects().ToList())
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            Roots.Clear();
            Components.Clear();
            Coroutines.Clear();
            Destroys.Clear();
            PendingScene = null;
            pointed = clicked = null;
            fixedTime = 0f;
            Time.timeScale = 1f;
            Time.time = Time.unscaledTime = Time.deltaTime = Time.unscaledDeltaTime = 0f;
            InputState.ReleaseAll();
            PlayerPrefs.Forget();
            SceneManager.ForgetHandlers();
            ResetGameStatics();
            Running = true;
            QuitRequested = false;
            foreach (MethodInfo method in GameTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
                if (method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null) Invoke(method, null);
            ActiveScene = "";
            PendingScene = scene;
            LoadPendingScene();
        }

        public static bool IsRunning => Running;

        public static void Wait(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / Time.FrameSeconds));
            for (int i = 0; i < frames && Running; i++) Step();
        }

        public static void Hold(string keys, float seconds)
        {
            string[] names = keys.Split('+');
            foreach (string key in names) InputState.SetKey(key, true);
            Wait(seconds);
            foreach (string key in names) InputState.SetKey(key, false);
        }

        public static void Press(string key) => Hold(key, Time.FrameSeconds);

        // Moves the pointer onto the first active button whose name or label contains the text.
        public static string Point(string text)
        {
            Button target = FindButton(text);
            if (target == null) return "no active button matches '" + text + "'";
            if (target != pointed)
            {
                if (pointed != null && EventSystem.current != null) SendPointer(pointed, false);
                pointed = target;
                if (EventSystem.current != null) SendPointer(target, true);
            }
            return null;
        }

        public static string Click(string text)
        {
            string missing = Point(text);
            if (missing != null) return missing;
            if (EventSystem.current == null) return "cannot click '" + text + "': no EventSystem";
            if (!pointed.interactable) return "cannot click '" + pointed.name + "': not interactable";
            // The click is handled within the next frame, after Update, as the event system's turn.
            clicked = pointed;
            Step();
            return null;
        }

        public static string Slide(string text, float value)
        {
            Slider slider = Object.FindObjectsByType<Slider>(FindObjectsSortMode.None).FirstOrDefault(s => s.isActiveAndEnabled && s.name.Contains(text));
            if (slider == null) return "no active slider matches '" + text + "'";
            slider.value = value;
            return null;
        }

        public static string Screen()
        {
            var lines = new StringBuilder("== " + ActiveScene + " ==\n");
            var visible = new List<(int order, string text)>();
            foreach (Text t in Object.FindObjectsByType<Text>(FindObjectsSortMode.None))
            {
                Canvas canvas = t.GetComponentInParent<Canvas>();
                if (!t.enabled || canvas == null || string.IsNullOrWhiteSpace(t.text) || Alpha(t) <= 0f) continue;
                string[] parts = t.text.Split('\n').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();
                visible.Add((canvas.sortingOrder, string.Join(" / ", parts)));
            }
            foreach (var item in visible.OrderByDescending(v => v.order)) lines.Append(item.text).Append('\n');
            foreach (Button b in Object.FindObjectsByType<Button>(FindObjectsSortMode.None))
                if (b.isActiveAndEnabled) lines.Append("[button] ").Append(b.name).Append(b.interactable ? "" : " (off)").Append('\n');
            return lines.ToString();
        }

        public static string Find(string text)
        {
            var lines = new StringBuilder();
            foreach (GameObject go in AllGameObjects())
                if (go.activeInHierarchy && go.name.Contains(text))
                    lines.Append(string.Format(CultureInfo.InvariantCulture, "{0} ({1:0.00}, {2:0.00})\n", go.name, go.transform.position.x, go.transform.position.y));
            return lines.ToString();
        }

        public static void Quit()
        {
            if (!Running) return;
            foreach (Component c in Components.ToList())
                if (!c.destroyed && c.gameObject.activeInHierarchy) Invoke(c.messages.OnApplicationQuit, c);
            Running = false;
        }

        // ---- the player loop ----

        public static void Step()
        {
            if (!Running) return;
            Frame++;
            PastEndOfFrame = false;
            Time.unscaledDeltaTime = Time.FrameSeconds;
            Time.unscaledTime += Time.FrameSeconds;
            // Each frame advances exactly Time.FrameSeconds, scaled by timeScale for scaled time,
            // unlike Unity, where deltaTime follows how long the frame really took.
            Time.deltaTime = Time.FrameSeconds * Time.timeScale;
            Time.time += Time.deltaTime;

            foreach (Component c in Live())
                if (!c.started && Enabled(c) && !c.destroyed) { c.started = true; Invoke(c.messages.Start, c); }
            while (fixedTime + Time.fixedDeltaTime <= Time.time + 0.0001f)
            {
                fixedTime += Time.fixedDeltaTime;
                Call(m => m.FixedUpdate);
                Physics2D.Simulate();
            }
            Call(m => m.Update);
            if (clicked != null)
            {
                Button button = clicked;
                clicked = null;
                try { button.onClick.Invoke(); }
                catch (Exception e) { Debug.LogError(e); }
            }
            RunCoroutines(false);
            Call(m => m.LateUpdate);
            RunCoroutines(true);
            PastEndOfFrame = true;

            foreach (var d in Destroys.ToList())
                if (d.at <= Time.time) { Destroys.Remove(d); DestroyNow(d.target); }
            Components.RemoveAll(c => c.destroyed);
            if (PendingScene != null) LoadPendingScene();
            if (QuitRequested) Quit();
        }

        private static void LoadPendingScene()
        {
            string next = PendingScene, previous = ActiveScene;
            PendingScene = null;
            foreach (GameObject root in Roots.ToList())
                if (!root.keptOnLoad) DestroyNow(root);
            ActiveScene = next;
            Scenes[next]();
            SceneManager.RaiseLoaded(previous, next);
        }

        private static void Call(Func<Messages, MethodInfo> pick)
        {
            foreach (Component c in Live())
            {
                MethodInfo method = pick(c.messages);
                if (method != null && c.started && !c.destroyed && Enabled(c)) Invoke(method, c);
            }
        }

        private static List<Component> Live() => Components.Where(c => c.awoken && !c.destroyed).ToList();

        private static bool Enabled(Component c) => (!(c is Behaviour b) || b.enabled) && c.gameObject.activeInHierarchy;

        private static void Invoke(MethodInfo method, object target, params object[] args)
        {
            if (method == null) return;
            try { method.Invoke(target, args.Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        }

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            var stack = new Stack<Transform>();
            for (int i = Roots.Count - 1; i >= 0; i--) stack.Push(Roots[i].transform);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                yield return t.gameObject;
                for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
            }
        }

        // ---- object life ----

        internal static void Register(Component c)
        {
            c.messages = Messages.For(c.GetType());
            Components.Add(c);
            if (c.gameObject.activeInHierarchy) Awaken(c);
        }

        private static void Awaken(Component c)
        {
            c.awoken = true;
            Invoke(c.messages.Awake, c);
            if (!c.destroyed && !c.enabledState && Enabled(c))
            {
                c.enabledState = true;
                Invoke(c.messages.OnEnable, c);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.awoken || b.destroyed || !b.gameObject.activeInHierarchy) return;
            if (b.enabled && !b.enabledState) { b.enabledState = true; Invoke(b.messages.OnEnable, b); }
            else if (!b.enabled && b.enabledState) { b.enabledState = false; Invoke(b.messages.OnDisable, b); }
        }

        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            if (go.activeInHierarchy != wasActive) Propagate(go, !wasActive);
        }

        private static void Propagate(GameObject go, bool nowActive)
        {
            foreach (Component c in go.components.ToList())
            {
                if (c.destroyed || c is Transform) continue;
                if (nowActive && !c.awoken) Awaken(c);
                else if (nowActive && !c.enabledState && Enabled(c)) { c.enabledState = true; Invoke(c.messages.OnEnable, c); }
                else if (!nowActive && c.enabledState) { c.enabledState = false; Invoke(c.messages.OnDisable, c); }
            }
            if (!nowActive) foreach (Coroutine co in Coroutines) if (co.owner.gameObject == go) co.done = true;
            foreach (Transform child in go.transform.children.ToList())
                if (child.gameObject.activeSelf) Propagate(child.gameObject, nowActive);
        }

        internal static void QueueDestroy(Object target, float t) => Destroys.Add((target, t <= 0f ? float.MinValue : Time.time + t));

        internal static void DestroyNow(Object target)
        {
            if (target.destroyed) return;
            if (target is GameObject go)
            {
                foreach (Component c in go.components.ToList()) DestroyComponent(c);
                foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                go.destroyed = true;
                go.transform.destroyed = true;
                Transform parent = go.transform.parent;
                if (parent != null) parent.children.Remove(go.transform);
                else Roots.Remove(go);
                if (pointed != null && pointed.gameObject == go) pointed = null;
            }
            else if (target is Component c && !(c is Transform))
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else if (!(target is Component)) target.destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c is Transform || c.destroyed) return;
            if (c.enabledState) { c.enabledState = false; Invoke(c.messages.OnDisable, c); }
            if (c.awoken) Invoke(c.messages.OnDestroy, c);
            c.destroyed = true;
            foreach (Coroutine co in Coroutines) if (co.owner == c) co.done = true;
        }

        internal static void Send(GameObject target, string method, object argument)
        {
            // Only one-parameter methods are looked up, and a GameObject with no receiver gets no
            // error here, whereas Unity's SendMessage by default logs one when no receiver exists.
            foreach (Component c in target.components.ToList())
                if (!c.destroyed && !(c is Transform)) Invoke(Messages.Find(c.GetType(), method, 1), c, argument);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            Coroutines.Add(co);
            try { co.Step(); }
            catch (Exception e) { co.done = true; Debug.LogError(e); }
            return co;
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in Coroutines.ToList())
            {
                if (co.done) continue;
                if (co.owner == null || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
                bool due = co.atEndOfFrame == endOfFrame && Frame >= co.resumeFrame &&
                    Time.time >= co.scaledUntil && Time.unscaledTime >= co.unscaledUntil;
                if (!due) continue;
                try { co.Step(); }
                catch (Exception e) { co.done = true; Debug.LogError(e); }
            }
            Coroutines.RemoveAll(co => co.done);
        }

        // ---- pointing ----

        private static Button FindButton(string text)
        {
            foreach (Button b in Object.FindObjectsByType<Button>(FindObjectsSortMode.None))
            {
                if (!b.isActiveAndEnabled) continue;
                Text label = b.GetComponentInChildren<Text>();
                if (b.name.Contains(text) || (label != null && label.text != null && label.text.Contains(text))) return b;
            }
            return null;
        }

        private static void SendPointer(Button button, bool enter)
        {
            var data = new PointerEventData(EventSystem.current);
            foreach (Component c in button.gameObject.components.ToList())
            {
                if (enter && c is IPointerEnterHandler e) e.OnPointerEnter(data);
                if (!enter && c is IPointerExitHandler x) x.OnPointerExit(data);
            }
        }

        private static float Alpha(Graphic g)
        {
            float alpha = g.color.a;
            for (Transform t = g.transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.gameObject.GetComponent<CanvasGroup>();
                if (group != null) alpha *= group.alpha;
            }
            return alpha;
        }

        // ---- a fresh run ----

        private static IEnumerable<Type> GameTypes()
        {
            var seen = new HashSet<string>();
            var queue = new Queue<Assembly>(Scenes.Values.Select(s => s.Method.DeclaringType.Assembly).Distinct());
            while (queue.Count > 0)
            {
                Assembly assembly = queue.Dequeue();
                if (!seen.Add(assembly.FullName)) continue;
                foreach (Type type in assembly.GetTypes()) yield return type;
                foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
                    if (!reference.Name.StartsWith("System") && !reference.Name.StartsWith("Microsoft") && reference.Name != "UnityEngine" &&
                        reference.Name != "netstandard" && reference.Name != "mscorlib")
                        queue.Enqueue(Assembly.Load(reference));
            }
        }

        private static void ResetGameStatics()
        {
            bool first = initialStatics == null;
            initialStatics ??= new Dictionary<FieldInfo, object>();
            foreach (Type type in GameTypes())
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsLiteral || field.IsInitOnly || type.ContainsGenericParameters) continue;
                    if (first) initialStatics[field] = field.GetValue(null);
                    else if (initialStatics.TryGetValue(field, out object value)) field.SetValue(null, value);
                }
        }
    }
}
