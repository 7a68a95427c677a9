// Stand-in for the Unity engine: the player loop (messages to behaviours), time, and destruction.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // The frame loop the host program drives. Messages are found by name, as Unity finds them.
    public static class EngineLoop
    {
        private static readonly List<Component> live = new List<Component>();
        private static readonly HashSet<Component> awoken = new HashSet<Component>();
        private static readonly HashSet<Component> started = new HashSet<Component>();
        private static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static float accumulator;

        // Runs after each fixed step (physics) and at the end of each frame's OnGUI passes (IMGUI).
        public static Action<float> PhysicsStep;
        public static Action<Action<EventType>> GuiPass;

        public static MethodInfo Find(Type type, string message)
        {
            if (methods.TryGetValue((type, message), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                foreach (var candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (candidate.Name == message && candidate.GetParameters().Length <= 1 && !candidate.IsAbstract) { m = candidate; break; }
            return methods[(type, message)] = m;
        }

        // Calls a message if the object has it; an exception is logged, as Unity logs it, and the loop goes on.
        public static void Send(object target, string message, object arg = null)
        {
            var m = Find(target.GetType(), message);
            if (m == null) return;
            try { m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        // Sends a message to every running behaviour of one object, as SendMessage does.
        public static void SendToObject(GameObject go, string message, object arg = null)
        {
            foreach (var c in go.GetComponents<MonoBehaviour>())
                if (Runs(c)) Send(c, message, arg);
        }

        internal static bool Awoken(Component c) => awoken.Contains(c);

        private static bool Runs(Component c) =>
            !c.destroyed && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled);

        internal static void Added(Component c)
        {
            if (!(c is MonoBehaviour)) return;
            live.Add(c);
            if (!c.gameObject.activeInHierarchy) return;
            Wake(c);
            if (Runs(c)) Send(c, "OnEnable");
        }

        private static void Wake(Component c)
        {
            if (awoken.Add(c)) Send(c, "Awake");
        }

        internal static void Removed(Component c)
        {
            live.Remove(c);
            awoken.Remove(c);
            started.Remove(c);
        }

        internal static void Created(GameObject root)
        {
            var all = root.GetComponentsInChildren<MonoBehaviour>(true);
            live.AddRange(all);
            foreach (var c in all)
                if (c.gameObject.activeInHierarchy) Wake(c);
            foreach (var c in all)
                if (Runs(c)) Send(c, "OnEnable");
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            var all = go.GetComponentsInChildren<MonoBehaviour>(true);
            foreach (var c in all)
            {
                if (now && c.gameObject.activeInHierarchy)
                {
                    Wake(c);
                    if (c.enabled) Send(c, "OnEnable");
                }
                else if (!now && c.enabled && awoken.Contains(c)) Send(c, "OnDisable");
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour)) return;
            // This stub sends Awake and then OnEnable or OnDisable here even when the GameObject
            // is inactive in the hierarchy; Unity sends none of these to a behaviour on an
            // inactive object.
            Wake(b);
            Send(b, b.enabled ? "OnEnable" : "OnDisable");
        }

        internal static void QueueDestroy(Object o, float at) => doomed.Add(new KeyValuePair<Object, float>(o, at));

        private static void Broadcast(string message)
        {
            foreach (var c in live.ToArray())
            {
                if (!Runs(c)) continue;
                if (message != "Start" && started.Add(c)) Send(c, "Start");
                if (Runs(c)) Send(c, message);
            }
        }

        // One rendered frame: fixed steps for the time that passed, then Update, LateUpdate and OnGUI.
        public static void Frame(float dt)
        {
            Time.BeginFrame(dt);
            Input.BeginFrame();
            accumulator += dt;
            // This stub runs every whole fixed step that dt covers, however large dt is; Unity
            // caps a frame's delta at Time.maximumDeltaTime, so a long frame there runs fewer
            // FixedUpdates.
            while (accumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                accumulator -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                Broadcast("FixedUpdate");
                PhysicsStep?.Invoke(Time.fixedDeltaTime);
                Time.fixedTime += Time.fixedDeltaTime;
                Time.inFixedStep = false;
            }
            Broadcast("Update");
            Broadcast("LateUpdate");
            GuiPass?.Invoke(type =>
            {
                foreach (var c in live.ToArray())
                    if (Runs(c) && Find(c.GetType(), "OnGUI") != null) Send(c, "OnGUI");
            });
            DestroyDue();
        }

        private static void DestroyDue()
        {
            var due = doomed.FindAll(p => p.Value <= Time.time);
            doomed.RemoveAll(p => p.Value <= Time.time);
            foreach (var p in due)
                if (p.Key) p.Key.DestroyNow();
        }
    }

    public static class Time
    {
        internal static bool inFixedStep;
        private static float frameTime, frameDelta = 0.02f;

        public static float time => inFixedStep ? fixedTime : frameTime;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        public static float unscaledTime => frameTime;
        public static float unscaledDeltaTime => frameDelta;
        public static int frameCount { get; private set; }

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            frameDelta = dt;
            frameTime += dt;
        }
    }
}
