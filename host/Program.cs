// The start: does the engine's part for the first scene. It builds the launch scene's object with
// LaunchPageManager and its fields, steps the frame loop for the seconds given (5 by default), prints
// the engine's log, each change of active scene and the volumes launching set, and exits. No other
// scene's objects are built.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
    static void Main(string[] args)
    {
        float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 5f;
        string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "hospital-game");
        Directory.CreateDirectory(data);
        EngineHost.EchoLog = true;
        EngineHost.PrefsPath = Path.Combine(data, "PlayerPrefs.txt");
        EngineHost.Reset();
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (scene.name == "Launch") BuildLaunchScene();
        };
        SceneManager.LoadScene("Launch");
        EngineHost.Run(seconds);
        Console.WriteLine("Master volume: " + AudioListener.volume + ", music volume: " + AudioManager.Instance.bgMusicVolume);
        Console.WriteLine("Active scene: " + SceneManager.GetActiveScene().name);
    }

    /// <summary>The launch scene holds one object with LaunchPageManager and its serialized fields.</summary>
    static void BuildLaunchScene()
    {
        LaunchPageManager launch = new GameObject("LaunchPageManager").AddComponent<LaunchPageManager>();
        launch.ios_full_version = "ios.full_version ";
        launch.ios_all_content = "ios.all_content ";
        launch.ios_all_level = "ios.all_level ";
        launch.ios_no_ads = "ios.no_ads ";
        launch.ios_download_link = "https://store.example/ios/hospital-game";
        launch.gp_full_version = "gp.full_version";
        launch.gp_all_content = "gp.all_content";
        launch.gp_all_level = "gp.all_level";
        launch.gp_no_ads = "gp.no_ads";
        launch.gp_download_link = "https://store.example/google-play/hospital-game";
        launch.amazon_full_version = "amazon.full_version";
        launch.amazon_all_content = "amazon.all_content";
        launch.amazon_all_level = "amazon.all_level";
        launch.amazon_no_ads = "amazon.no_ads";
        launch.amazon_download_link = "https://store.example/amazon/hospital-game";
        launch.bgVolume = 0.8f;
    }
}
