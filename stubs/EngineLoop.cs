// Stand-in for the Unity engine's player loop (UnityEngine, UnityEngine.SceneManagement): frame order,
// object lifecycle messages, Time, Debug, Input, Screen, Camera and scene loading. EngineHost at the end is
// not Unity API: it is the host-side handle with which the host program and the tests drive the loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class EngineLoop
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> pendingDestroys = new List<Object>();

        internal static IEnumerable<GameObject> AllSceneObjects()
        {
            foreach (GameObject r in roots.ToArray())
                foreach (GameObject go in Walk(r)) yield return go;
        }
        static IEnumerable<GameObject> Walk(GameObject go)
        {
            if (go.destroyed) yield break;
            yield return go;
            foreach (Transform ch in go.transform.children.ToArray())
                foreach (GameObject g in Walk(ch.gameObject)) yield return g;
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                if (active)
                {
                    if (!go.activeInHierarchy) return;
                    if (!mb.awakened) { mb.awakened = true; Messages.Send(mb, "Awake"); }
                    if (mb.enabledValue && !mb.destroyed && go.activeInHierarchy) CallEnable(mb);
                }
                else
                {
                    if (mb.awakened && mb.enabledValue) CallDisable(mb);
                    Coroutines.StopAllOf(mb);
                }
            }
            foreach (Transform ch in go.transform.children.ToArray())
                if (ch.gameObject.activeSelfValue && !ch.destroyed) ActivationChanged(ch.gameObject, active);
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb && c.gameObject.activeInHierarchy)
            {
                mb.awakened = true;
                Messages.Send(mb, "Awake");
                if (mb.enabledValue && !mb.destroyed && mb.gameObject.activeInHierarchy) CallEnable(mb);
            }
        }
        internal static void CallEnable(MonoBehaviour mb)
        {
            if (!mb.started) mb.startPending = true;
            Messages.Send(mb, "OnEnable");
        }
        internal static void CallDisable(MonoBehaviour mb) => Messages.Send(mb, "OnDisable");
        internal static void CallDestroy(MonoBehaviour mb)
        {
            Coroutines.StopAllOf(mb);
            if (mb.awakened) Messages.Send(mb, "OnDestroy");
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.startPending || mb.started || !mb.awakened || !mb.isActiveAndEnabled) continue;
                mb.started = true; mb.startPending = false;
                if (Messages.Send(mb, "Start") is System.Collections.IEnumerator routine) mb.StartCoroutine(routine);
            }
        }

        static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.started && mb.isActiveAndEnabled) Messages.Send(mb, message);
        }

        internal static void Step(float dt)
        {
            Time.frameCount++;
            Time.deltaTime = dt;
            Time.time += Time.deltaTime;
            SceneManager.ProcessPending();
            Input.BeginFrame();
            RunStarts();
            // Each Step sends FixedUpdate exactly once, using the frame's deltaTime; Unity instead
            // runs FixedUpdate zero or more times per frame on its own fixed timestep.
            Broadcast("FixedUpdate");
            Physics2D.Simulate(Time.deltaTime);
            EventSystem.Dispatch();
            // LateUpdate is never sent in this stub, whereas Unity calls it on every active
            // behaviour after Update.
            Broadcast("Update");
            Coroutines.Tick(false);
            DG.Tweening.TweenManager.Update(Time.deltaTime);
            Coroutines.Tick(true);
            ProcessDestroys();
        }

        internal static void ProcessDestroys()
        {
            while (pendingDestroys.Count > 0)
            {
                Object o = pendingDestroys[0];
                pendingDestroys.RemoveAt(0);
                if (o is GameObject go) go.DestroyNow();
                else if (o is Component c) c.DestroyNow();
                else o.destroyed = true;
            }
        }

        internal static void DestroyAll(bool keepDontDestroyOnLoad)
        {
            foreach (GameObject r in roots.ToArray())
                if (!(keepDontDestroyOnLoad && r.dontDestroyOnLoad)) r.DestroyNow();
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        internal static void Reset() { time = deltaTime = 0; frameCount = 0; }
    }

    public static class Debug
    {
        public static void Log(object message) => EngineHost.Write("Log", message);
        public static void LogWarning(object message) => EngineHost.Write("Warning", message);
        public static void LogError(object message) => EngineHost.Write("Error", message);
        public static void LogException(Exception e) => EngineHost.Write("Exception", e);
    }

    /// <summary>
    /// Only None and Escape exist in this stub; Unity's KeyCode has a value for every key, with
    /// Escape also at 27.
    /// </summary>
    public enum KeyCode { None = 0, Escape = 27 }

    public static class Input
    {
        internal static Vector2 pointer;
        internal static bool button, buttonDown, buttonUp;
        internal static KeyCode keyDown;
        internal static readonly Queue<Action> queue = new Queue<Action>();

        public static Vector3 mousePosition => new Vector3(pointer.x, pointer.y, 0);
        /// <summary>
        /// Only button 0 can read as pressed in this stub; Unity also reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButton(int b) => b == 0 && button;
        public static bool GetMouseButtonDown(int b) => b == 0 && buttonDown;
        public static bool GetMouseButtonUp(int b) => b == 0 && buttonUp;
        public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && keyDown == key;
        public static bool multiTouchEnabled { get; set; } = true;

        /// <summary>One queued pointer or key change is taken per frame.</summary>
        internal static void BeginFrame()
        {
            buttonDown = buttonUp = false;
            keyDown = KeyCode.None;
            if (queue.Count > 0) queue.Dequeue()();
        }
        internal static void Reset() { pointer = Vector2.zero; button = buttonDown = buttonUp = false; keyDown = KeyCode.None; queue.Clear(); multiTouchEnabled = true; }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is fixed at 1024x768 here, whereas Unity reports the real window or display
        /// size.
        /// </summary>
        public static int width => 1024;
        public static int height => 768;
    }

    /// <summary>A fixed orthographic camera at (0,0,-10) looking at the world through a 1024x768 screen.</summary>
    public class Camera : Behaviour
    {
        static Camera mainCamera;
        public float orthographicSize = 5f;

        /// <summary>
        /// When no camera exists, this stub creates one tagged MainCamera and keeps it across scene
        /// loads; Unity's Camera.main never creates a camera and gives null when no enabled camera
        /// carries that tag.
        /// </summary>
        public static Camera main
        {
            get
            {
                if (mainCamera == null)
                {
                    var go = new GameObject("Main Camera") { tag = "MainCamera" };
                    go.transform.position = new Vector3(0, 0, -10);
                    Object.DontDestroyOnLoad(go);
                    mainCamera = go.AddComponent<Camera>();
                }
                return mainCamera;
            }
        }
        float PixelsPerUnit => Screen.height / (2f * orthographicSize);
        /// <summary>
        /// This stub always uses orthographic math and ignores the camera's rotation, unlike Unity,
        /// which also handles perspective and rotated cameras. For example, size 5 gives 768 / 10 =
        /// 76.8 pixels per unit, so screen x 1024 maps to world x = 512 / 76.8 ≈ 6.67.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) / PixelsPerUnit, c.y + (p.y - Screen.height / 2f) / PixelsPerUnit, c.z + p.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 c = transform.position;
            return new Vector3((w.x - c.x) * PixelsPerUnit + Screen.width / 2f, (w.y - c.y) * PixelsPerUnit + Screen.height / 2f, w.z - c.z);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only Single exists here; Unity also has Additive.
    /// </summary>
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        internal static string activeName = "";
        static string pending;
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene { name = activeName };
        /// <summary>As in Unity, the scene is loaded at the start of the next frame.</summary>
        public static void LoadScene(string sceneName) { pending = sceneName; }

        /// <summary>
        /// Any scene name is accepted, and loading only clears the roots not kept by
        /// DontDestroyOnLoad; Unity logs an error for a scene that is not in the build.
        /// </summary>
        internal static void ProcessPending()
        {
            if (pending == null) return;
            string name = pending;
            pending = null;
            EngineLoop.DestroyAll(true);
            activeName = name;
            EngineHost.Write("Scene", name);
            sceneLoaded?.Invoke(new Scene { name = name }, LoadSceneMode.Single);
        }
        internal static void Reset() { activeName = ""; pending = null; sceneLoaded = null; }
    }
}

namespace UnityEngine
{
    /// <summary>
    /// Not Unity API: the host-side handle of the engine stand-in. The host program and the tests step the
    /// frame loop, feed the pointer and keys, register the assets Resources.Load returns, read the log, and
    /// reset everything between runs. Game code never uses it.
    /// </summary>
    public static class EngineHost
    {
        public static float FrameTime = 1f / 60f;
        public static readonly List<string> Logs = new List<string>();
        public static bool EchoLog;
        public static readonly List<string> OpenedUrls = new List<string>();
        public static bool QuitRequested;
        public static RuntimePlatform Platform = RuntimePlatform.LinuxPlayer;
        public static string StreamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string PrefsPath
        {
            get => PlayerPrefs.path;
            set { PlayerPrefs.path = value; PlayerPrefs.Load(); }
        }

        internal static void Write(string kind, object message)
        {
            string line = kind + ": " + message;
            Logs.Add(line);
            if (EchoLog || kind == "Exception") (kind == "Exception" ? Console.Error : Console.Out).WriteLine(line);
        }

        public static void Step(int frames = 1) { for (int i = 0; i < frames; i++) EngineLoop.Step(FrameTime); }
        public static void Run(float seconds) => Step(Math.Max(1, (int)Math.Ceiling(seconds / FrameTime - 1e-4)));
        public static bool RunUntil(Func<bool> done, float maxSeconds)
        {
            for (float t = 0; t <= maxSeconds; t += FrameTime)
            {
                if (done()) return true;
                EngineLoop.Step(FrameTime);
            }
            return done();
        }

        public static void PointerDown(Vector2 screen) => Input.queue.Enqueue(() => { Input.pointer = screen; Input.button = Input.buttonDown = true; });
        public static void PointerMove(Vector2 screen) => Input.queue.Enqueue(() => Input.pointer = screen);
        public static void PointerUp() => Input.queue.Enqueue(() => { Input.button = false; Input.buttonUp = true; });
        public static void PressKey(KeyCode key) => Input.queue.Enqueue(() => Input.keyDown = key);
        /// <summary>Press and release at a screen point, stepping the frames it takes.</summary>
        public static void Click(Vector2 screen) { PointerDown(screen); PointerUp(); Step(2); }
        /// <summary>Press at from, move to to in the given number of frames, release; steps the frames.</summary>
        public static void Drag(Vector2 from, Vector2 to, int frames = 10, bool release = true)
        {
            PointerDown(from);
            for (int i = 1; i <= frames; i++) PointerMove(Vector2.Lerp(from, to, i / (float)frames));
            if (release) PointerUp();
            Step(frames + (release ? 2 : 1));
        }

        public static void RegisterResource(string path, Object asset) => Resources.assets[path] = asset;
        /// <summary>A prefab: an asset object that never wakes and is not in the scene; parent children under it before adding their components.</summary>
        public static GameObject NewPrefab(string name, params Type[] components)
        {
            var go = new GameObject(name, components.Contains(typeof(RectTransform)) || components.Any(t => typeof(UI.Graphic).IsAssignableFrom(t)), true);
            foreach (Type t in components) if (t != typeof(RectTransform)) go.AddComponent(t);
            return go;
        }

        public static void Reset()
        {
            EngineLoop.DestroyAll(false);
            EngineLoop.ProcessDestroys();
            EngineLoop.roots.Clear();
            EngineLoop.behaviours.Clear();
            EngineLoop.pendingDestroys.Clear();
            Coroutines.Clear();
            DG.Tweening.TweenManager.Reset();
            Time.Reset();
            Input.Reset();
            SceneManager.Reset();
            Physics2D.Reset();
            Resources.assets.Clear();
            EventSystem.Reset();
            AndroidJavaObject.ResetAll();
            AdsManager.Reset();
            AppStore.Reset();
            Logs.Clear();
            OpenedUrls.Clear();
            QuitRequested = false;
            Platform = RuntimePlatform.LinuxPlayer;
            Application.targetFrameRate = -1;
            AudioListener.volume = 1f;
            PlayerPrefs.Load();
        }
    }
}
