/*
 * Checks LaunchPageManager's start-up. The store ids and download link for the running platform
 * are copied, trimmed, into UnlockManager's statics. The saved level and audio flag are read from
 * PlayerPrefs. The first move to HomePage goes through a launch Loading. Several test inputs carry
 * stray spaces so that the trimming shows in the asserts.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LaunchTests : GameTest
{
    /// <summary>
    /// Ids for all three platforms, some padded with spaces. Only the set for EngineHost's platform
    /// should reach UnlockManager.
    /// </summary>
    static LaunchPageManager BuildLaunchScene()
    {
        var launch = new GameObject("LaunchPageManager").AddComponent<LaunchPageManager>();
        launch.ios_full_version = " ios.full ";
        launch.ios_all_level = "ios.levels";
        launch.ios_download_link = " https://store.example/ios";
        launch.gp_full_version = "gp.full ";
        launch.gp_all_level = "gp.levels";
        launch.gp_download_link = "https://store.example/gp";
        launch.amazon_full_version = " amazon.full";
        launch.amazon_all_level = "amazon.levels";
        launch.amazon_download_link = "https://store.example/amazon";
        launch.bgVolume = 0.4f;
        return launch;
    }

    [Fact]
    public void LaunchSetsUpAndOpensTheHomePageThroughLoading()
    {
        PlayerPrefs.SetInt("audio", 0);
        PlayerPrefs.SetInt("CurrentLv", 3);
        // Saves to the test's file and sets the path again, so the launch reads back what was just
        // written.
        PlayerPrefs.Save();
        EngineHost.PrefsPath = prefsFile;
        BuildLaunchScene();

        // After the first frame: 60 fps, single touch, trimmed iOS ids with no platform set, and
        // level 3 from prefs. Volume is still 1 at this point.
        EngineHost.Step();
        Assert.Equal(60, Application.targetFrameRate);
        Assert.False(Input.multiTouchEnabled);
        Assert.Equal("ios.full", UnlockManager.full_version);
        Assert.Equal("https://store.example/ios", UnlockManager.downloadLink);
        Assert.Equal(3, UnlockManager.currentLv);
        Assert.Equal(1f, AudioListener.volume);

        // By 0.15 s the saved audio flag 0 has muted the listener, the music volume is in place,
        // and a launch Loading with a 2 s delay is up.
        EngineHost.Run(0.15f);
        Assert.Equal(0f, AudioListener.volume);
        Assert.Equal(0.4f, AudioManager.Instance.bgMusicVolume);
        Assert.True(Loading.current.isLaunchLoading);
        Assert.Equal(2f, Loading.current.nextDelay);

        // Two more frames reach HomePage with Loading still over it. Loading is gone within 2.1 s.
        EngineHost.Step(2);
        Assert.Equal("HomePage", SceneManager.GetActiveScene().name);
        Assert.NotNull(Loading.current);
        EngineHost.Run(2.1f);
        Assert.Null(Loading.current);
        Assert.Null(GameObject.Find("Loading"));
        NoExceptions();
    }

    [Theory]
    [InlineData(32, "gp.full", "gp.levels", "https://store.example/gp")]
    [InlineData(7, "amazon.full", "amazon.levels", "https://store.example/amazon")]
    public void OnAndroidTheStoreIdsAndLinkFollowThePlatformCode(int platformCode, string full, string levels, string link)
    {
        EngineHost.Platform = RuntimePlatform.Android;
        // On Android the platformCode static of the Java IAP class picks the set, with 32 and 7
        // each mapping to one row.
        new AndroidJavaClass(AndroidHelper.IAP_MANAGER_CLASS).SetStatic("platformCode", platformCode);
        BuildLaunchScene();

        EngineHost.Step();

        Assert.Equal(full, UnlockManager.full_version);
        Assert.Equal(levels, UnlockManager.all_level);
        Assert.Equal(link, UnlockManager.downloadLink);
    }
}
