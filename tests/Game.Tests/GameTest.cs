using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine stand-in is global state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: a fresh engine with its own PlayerPrefs file, and builders for the objects a
/// scene or prefab would hold. UI objects sit under a "Canvas" scaled so one UI unit is one screen pixel.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string prefsFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N") + ".txt");
    protected Transform canvas;

    protected GameTest()
    {
        EngineHost.PrefsPath = prefsFile;
        EngineHost.Reset();
        UnityEngine.Random.InitState(7);
        // Statics a launch in another test may have changed: the level and the store product ids.
        UnlockManager.currentLv = 1;
        UnlockManager.full_version = "full_version";
        UnlockManager.all_content = "all_content";
        UnlockManager.all_level = "all_level";
        UnlockManager.no_ads = "no_ads";
        canvas = Ui("Canvas", null).transform;
        canvas.localScale = Vector3.one / 76.8f;
        // The store popup's prefab, as the game's Resources hold it.
        EngineHost.RegisterResource("IapPopUp", EngineHost.NewPrefab("IapPopUp", typeof(RectTransform), typeof(IapPopUp)));
    }

    public void Dispose()
    {
        EngineHost.Reset();
        File.Delete(prefsFile);
    }

    /// <summary>An object under parent (local position zero) with the given components, added in order.</summary>
    protected static GameObject Obj(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    /// <summary>A UI object (RectTransform) under parent.</summary>
    protected static GameObject Ui(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    /// <summary>The object at path under root, made (as UI objects) where missing.</summary>
    protected static Transform Path(Transform root, string path)
    {
        foreach (string part in path.Split('/')) root = root.Find(part) ?? Ui(part, root).transform;
        return root;
    }

    /// <summary>The "AlertPopUp" prefab: a mask, a container with the text and the yes and no buttons.</summary>
    protected static void AlertPrefab()
    {
        GameObject prefab = EngineHost.NewPrefab("AlertPopUp", typeof(RectTransform));
        Image mask = Ui("Mask", prefab.transform, typeof(Image)).GetComponent<Image>();
        GameObject box = Ui("Container", prefab.transform);
        Text text = Ui("Text", box.transform, typeof(Text)).GetComponent<Text>();
        text.text = "Alert";
        Ui("Yes", box.transform, typeof(Image), typeof(Button));
        Ui("No", box.transform, typeof(Image), typeof(Button));
        var alert = prefab.AddComponent<AlertPopUpController>();
        alert.mask = mask;
        alert.container = (RectTransform)box.transform;
        alert.txtInfo = text;
        EngineHost.RegisterResource("AlertPopUp", prefab);
    }

    public class CountingDirector : Director
    {
        public int pauses, resumes;
        public override void OnDirectorPause() => pauses++;
        public override void OnDirectorResume() => resumes++;
    }

    protected static T Add<T>(string name, Transform parent) where T : Component => Obj(name, parent, typeof(T)).GetComponent<T>();

    /// <summary>A silent clip that Resources.Load finds under path.</summary>
    protected static AudioClip Clip(string path, float seconds)
    {
        AudioClip clip = AudioClip.Create(path, (int)(seconds * 1000), 1, 1000, false);
        EngineHost.RegisterResource(path, clip);
        return clip;
    }

    protected static Vector2 Screen(Transform t) => Camera.main.WorldToScreenPoint(t.position);

    /// <summary>Sets a private or public field the scene would have serialized.</summary>
    protected static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

    /// <summary>Whether a BlockLayer stands over the UI.</summary>
    protected static bool Blocked => UnityEngine.Object.FindObjectOfType<BlockLayer>() != null;

    protected static bool Logged(string text) => EngineHost.Logs.Any(l => l.Contains(text));

    protected static void NoExceptions() => Assert.DoesNotContain(EngineHost.Logs, l => l.StartsWith("Exception"));
}
