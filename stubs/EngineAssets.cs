// Stand-in for the Unity engine's renderers, assets, audio and platform services (UnityEngine): sprites and
// textures with pixel buffers, materials, particles, animators, line renderers, audio sources that play
// nothing but keep isPlaying for the clip's length, Resources (what the host registered), PlayerPrefs kept
// in a file, Application (URLs and quit recorded), WWW over local files, and the inspector attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;
        Material materialValue;
        /// <summary>
        /// Here a renderer with no material gets a new empty one and the getter never copies; in
        /// Unity this getter clones a shared material into an instance used by this renderer only.
        /// </summary>
        public Material material { get => materialValue ??= new Material(); set => materialValue = value; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public Vector3 GetPosition(int index) => points[index];
        public void SetPosition(int index, Vector3 position) => points[index] = position;
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>
        /// Pivot and pixelsPerUnit are dropped in this stub, whereas a Unity sprite keeps both and
        /// uses them for its placement and size.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, name = texture?.name ?? "" };
    }

    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode;
    }

    /// <summary>A real pixel buffer, so code that paints or reads pixels works.</summary>
    public class Texture2D : Texture
    {
        Color32[] pixels;
        public Texture2D(int width, int height) { Resize(width, height); }
        void Resize(int w, int h) { width = w; height = h; pixels = new Color32[w * h]; }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        public void SetPixels32(Color32[] colors) => pixels = (Color32[])colors.Clone();
        /// <summary>
        /// Does nothing in this stub, as the pixels already sit in the buffer above; in Unity,
        /// Apply uploads the pixels set since the last call to the GPU.
        /// </summary>
        public void Apply() { }
        /// <summary>Reads the size of a PNG; the pixels are left blank (nothing here draws them).</summary>
        public bool LoadImage(byte[] data)
        {
            byte[] png = { 137, 80, 78, 71 };
            // Only a PNG signature is accepted, so JPEG data gives false here, while Unity's
            // LoadImage also decodes JPEG.
            if (data == null || data.Length < 24 || !data.Take(4).SequenceEqual(png)) return false;
            Resize(BigEndian(data, 16), BigEndian(data, 20));
            return true;
        }
        static int BigEndian(byte[] d, int i) => d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3];
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    /// <summary>Plays nothing; it records the state it was asked to play.</summary>
    public class Animator : Behaviour
    {
        string state;
        public void CrossFade(string stateName, float normalizedTransitionDuration) => state = stateName;
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }
        /// <summary>A silent clip of the given length.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = lengthSamples / (float)frequency };
    }

    public static class AudioListener
    {
        public static float volume = 1f;
    }

    /// <summary>Plays nothing audible; isPlaying holds for the clip's length (for ever when looping).</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        float startedAt = float.NaN, endsAt = float.NaN;

        public bool isPlaying => !float.IsNaN(startedAt) && clip != null && Time.time >= startedAt && (loop || Time.time < endsAt) && gameObject.activeInHierarchy;
        public void Play() => PlayDelayed(0f);
        public void PlayDelayed(float delay) { startedAt = Time.time + delay; endsAt = startedAt + (clip != null ? clip.length : 0f); }
        public void Stop() { startedAt = endsAt = float.NaN; }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        /// <summary>What the host registered under path, or null as Unity gives for a missing asset.</summary>
        public static Object Load(string path) => assets.TryGetValue(path, out Object o) ? o : null;
        public static T Load<T>(string path) where T : Object
        {
            Object o = Load(path);
            if (o is T t) return t;
            if (o is GameObject go && typeof(Component).IsAssignableFrom(typeof(T))) return (T)(object)go.GetComponent(typeof(T));
            return null;
        }
    }

    /// <summary>Values live in memory and in the file EngineHost.PrefsPath, written on Save.</summary>
    public static class PlayerPrefs
    {
        internal static string path = Path.Combine(Path.GetTempPath(), "unity-standin-playerprefs.txt");
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        internal static void Load()
        {
            values.Clear();
            if (!File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                int tab = line.IndexOf('\t');
                if (tab > 0) values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
            }
        }
        public static void Save() => File.WriteAllLines(path, values.Select(p => Escape(p.Key) + "\t" + Escape(p.Value)));
        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");
        static string Unescape(string s) => s.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\\", "\\");

        public static void SetInt(string key, int value) => values[key] = "i" + value.ToString(CultureInfo.InvariantCulture);
        public static void SetString(string key, string value) => values[key] = "s" + value;
        public static int GetInt(string key, int defaultValue = 0) =>
            values.TryGetValue(key, out string v) && v[0] == 'i' ? int.Parse(v.Substring(1), CultureInfo.InvariantCulture) : defaultValue;
        public static string GetString(string key, string defaultValue = "") =>
            values.TryGetValue(key, out string v) && v[0] == 's' ? v.Substring(1) : defaultValue;
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteAll() { values.Clear(); Save(); }
    }

    public enum RuntimePlatform { LinuxPlayer = 13, Android = 11, IPhonePlayer = 8 }

    public static class Application
    {
        public static int targetFrameRate = -1;
        public static RuntimePlatform platform => EngineHost.Platform;
        public static string streamingAssetsPath => EngineHost.StreamingAssetsPath;
        /// <summary>Recorded in EngineHost.OpenedUrls; nothing is opened.</summary>
        public static void OpenURL(string url) { EngineHost.OpenedUrls.Add(url); Debug.Log("OpenURL " + url); }
        /// <summary>Recorded in EngineHost.QuitRequested; the process goes on.</summary>
        public static void Quit() { EngineHost.QuitRequested = true; Debug.Log("Application.Quit"); }
    }

    /// <summary>Unity's legacy WWW over a local file (a path or a file:// URL).</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public byte[] bytes { get; }
        public string error { get; }
        /// <summary>
        /// Everything is read in the constructor, so isDone is already true and keepWaiting false.
        /// Unity's WWW loads asynchronously and also fetches http and https URLs, which this stub
        /// looks up as file paths and ends with an error.
        /// </summary>
        public bool isDone => true;
        public override bool keepWaiting => !isDone;
        public WWW(string url)
        {
            string file = url.StartsWith("file://") ? url.Substring(7) : url;
            if (File.Exists(file)) bytes = File.ReadAllBytes(file);
            else { error = "Couldn't open file " + file; bytes = new byte[0]; }
        }
        public Texture2D texture
        {
            get
            {
                var tex = new Texture2D(2, 2);
                if (error == null) tex.LoadImage(bytes);
                return tex;
            }
        }
        public Texture2D textureNonReadable => texture;
        public void Dispose() { }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute(float height = 8) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
}
