// Stand-in for the Unity engine: Host plays the player's frame loop; Time, Random, Input, Debug,
// coroutines, Application and AudioSettings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Routine> coroutines = new List<Routine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly HashSet<Behaviour> awoken = new HashSet<Behaviour>();
        static readonly HashSet<Behaviour> started = new HashSet<Behaviour>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static float fixedAccumulator;

        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public float resumeAt;
            public int frame;
        }

        internal class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float next;
            public float rate;
        }

        /// <summary>True once Application.Quit has gone through.</summary>
        public static bool HasQuit { get; internal set; }

        /// <summary>Every GameObject in the scene, prefabs left out.</summary>
        public static List<GameObject> SceneObjects()
        {
            return objects.FindAll(g => g.inScene);
        }

        /// <summary>A GameObject kept as an asset: it is not in the scene, and Instantiate copies it.</summary>
        public static GameObject Prefab(string name)
        {
            GameObject go = new GameObject(name);
            go.isPrefab = true;
            return go;
        }

        public static void Step(float deltaTime = 1 / 60f)
        {
            Time.time += deltaTime;
            Time.frameCount++;
            Time.smoothDeltaTime = Time.frameCount == 1 ? deltaTime : Time.smoothDeltaTime * 0.8f + deltaTime * 0.2f;
            StartPending();

            fixedAccumulator += deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Send("FixedUpdate");
                foreach (Rigidbody r in Components<Rigidbody>()) r.Simulate(Time.fixedDeltaTime);
                foreach (ParticleSystem p in Components<ParticleSystem>()) p.Simulate(Time.fixedDeltaTime);
            }

            Time.deltaTime = deltaTime;
            StartPending();
            Send("Update");
            RunCoroutines();
            RunInvokes();
            Send("LateUpdate");
            Input.EndFrame();
        }

        public static void Run(int frames, float deltaTime = 1 / 60f)
        {
            for (int i = 0; i < frames && !HasQuit; i++) Step(deltaTime);
        }

        public static void SetKey(KeyCode key, bool down) { Input.Set(key, down); }

        public static void DrawGizmos()
        {
            Gizmos.Clear();
            Send("OnDrawGizmos");
        }

        /// <summary>Empties the scene and sets time back to zero.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
                if (go && go.transform.parent == null) Object.Destroy(go);
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            awoken.Clear();
            started.Clear();
            fixedAccumulator = 0;
            Time.time = 0;
            Time.frameCount = 0;
            Time.deltaTime = 1 / 60f;
            Time.smoothDeltaTime = 1 / 60f;
            Time.fixedDeltaTime = 0.02f;
            Input.Clear();
            Gizmos.Clear();
            HasQuit = false;
            Application.quitCancelled = false;
        }

        internal static IEnumerable<T> Components<T>() where T : Component
        {
            List<T> found = new List<T>();
            foreach (GameObject go in objects.ToArray())
                if (go.inScene && go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (c is T t && (!(c is Behaviour b) || b.enabled)) found.Add(t);
            return found;
        }

        internal static void Send(string message)
        {
            foreach (Behaviour b in Components<Behaviour>())
                if (!b.destroyed && b.enabled && b.gameObject.activeInHierarchy) Call(b, message);
        }

        static void StartPending()
        {
            foreach (Behaviour b in Components<Behaviour>())
                if (!b.destroyed && started.Add(b)) Call(b, "Start");
        }

        internal static void Wake(Component c)
        {
            if (!(c is Behaviour b) || c.destroyed) return;
            if (awoken.Add(b)) Call(b, "Awake");
            if (b.enabled && !b.destroyed) Call(b, "OnEnable");
        }

        internal static void Sleep(Component c, bool stopCoroutines)
        {
            if (!(c is Behaviour b) || !awoken.Contains(b)) return;
            if (b.enabled && b.gameObject.inScene && b.gameObject.activeInHierarchy) Call(b, "OnDisable");
            if (stopCoroutines) coroutines.RemoveAll(r => r.owner == b);
        }

        internal static object Call(object target, string message)
        {
            Type type = target.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, message)] = method;
            }
            if (method == null) return null;
            try
            {
                object result = method.Invoke(target, null);
                if (result is IEnumerator routine && target is MonoBehaviour mb) StartCoroutine(mb, routine);
                return result;
            }
            catch (TargetInvocationException e)
            {
                // As the player does: the exception is logged and the other scripts go on.
                Debug.Log(e.InnerException);
                return null;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            Routine r = new Routine { owner = owner, body = body };
            Advance(r);
            return new Coroutine();
        }

        static void Advance(Routine r)
        {
            if (!r.body.MoveNext())
            {
                coroutines.Remove(r);
                return;
            }
            // Anything else yielded, a Coroutine included, resumes on the next frame here, unlike
            // Unity, where yielding the Coroutine that StartCoroutine returns waits until that
            // coroutine ends.
            r.resumeAt = r.body.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
            r.frame = Time.frameCount;
            if (!coroutines.Contains(r)) coroutines.Add(r);
        }

        static void RunCoroutines()
        {
            foreach (Routine r in coroutines.ToArray())
            {
                if (!coroutines.Contains(r) || !r.owner || !r.owner.gameObject.activeInHierarchy) continue;
                if (r.body.Current is CustomYieldInstruction c && c.keepWaiting) continue;
                if (Time.time < r.resumeAt || r.frame == Time.frameCount) continue;
                Advance(r);
            }
        }

        static void RunInvokes()
        {
            foreach (Invocation i in invokes.ToArray())
            {
                while (invokes.Contains(i) && i.owner && Time.time >= i.next)
                {
                    i.next += i.rate;
                    if (i.owner.enabled && i.owner.gameObject.activeInHierarchy) Call(i.owner, i.method);
                }
            }
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = 1 / 60f;
        public static float smoothDeltaTime { get; internal set; } = 1 / 60f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static void InitState(int seed) { random = new System.Random(seed); }

        public static float value { get { return (float)random.NextDouble(); } }

        /// <summary>
        /// NextDouble stays below 1, so max itself never comes back here, unlike Unity, whose float
        /// Range includes the maximum.
        /// </summary>
        public static float Range(float min, float max) { return min + (max - min) * value; }

        // The maximum is excluded, unless it equals the minimum.
        public static int Range(int min, int max) { return max <= min ? min : random.Next(min, max); }

        public static Vector3 onUnitSphere
        {
            get
            {
                Vector3 v;
                do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                while (v.sqrMagnitude > 1f || v.sqrMagnitude < 1e-4f);
                return v.normalized;
            }
        }
    }

    /// <summary>
    /// Only these keys exist here, far fewer than Unity's KeyCode, though the ones given keep
    /// Unity's values.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        BackQuote = 96,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> released = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return pressed.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return released.Contains(key); }

        internal static void Set(KeyCode key, bool down)
        {
            if (down && held.Add(key)) pressed.Add(key);
            if (!down && held.Remove(key)) released.Add(key);
        }

        internal static void EndFrame()
        {
            pressed.Clear();
            released.Clear();
        }

        internal static void Clear()
        {
            held.Clear();
            EndFrame();
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    public static class Application
    {
        internal static bool quitCancelled;

        // Tells every behaviour; the run ends unless one of them cancels.
        public static void Quit()
        {
            quitCancelled = false;
            Host.Send("OnApplicationQuit");
            if (!quitCancelled) Host.HasQuit = true;
        }

        public static void CancelQuit() { quitCancelled = true; }
    }

    public static class AudioSettings
    {
        /// <summary>
        /// A fixed 48000 unless something sets it, whereas Unity reports the sample rate of the
        /// actual audio output.
        /// </summary>
        public static int outputSampleRate { get; set; } = 48000;
    }
}
