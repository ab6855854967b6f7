/* 启动页游戏管理类 */
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

public class LaunchPageManager : MonoBehaviour
{

    /// <summary>
    /// Each store group holds product ids that Start copies into UnlockManager's static key names,
    /// which UnlockManager then uses as PlayerPrefs keys for purchase flags. Trim drops stray
    /// whitespace typed in the inspector.
    /// </summary>
    [Header("ios iap id")]
    public string ios_full_version = string.Empty;
    public string ios_all_content = string.Empty;
    public string ios_all_level = string.Empty;
    public string ios_no_ads = string.Empty;
    public string ios_download_link = string.Empty;

    [Header("google play iap id")]
    public string gp_full_version = string.Empty;
    public string gp_all_content = string.Empty;
    public string gp_all_level = string.Empty;
    public string gp_no_ads = string.Empty;
    public string gp_download_link = string.Empty;

    [Header("amazon iap id")]
    public string amazon_full_version = string.Empty;
    public string amazon_all_content = string.Empty;
    public string amazon_all_level = string.Empty;
    public string amazon_no_ads = string.Empty;
    public string amazon_download_link = string.Empty;

    [Header("Other")]
    [Range(0.1f, 1.0f)]
    /// <summary>
    /// bg音量
    /// </summary>
    public float bgVolume = 1.0f;

    /// <summary>
    /// 初始化游戏资源
    /// </summary>
    /// <returns></returns>
    IEnumerator Start()
    {
        Application.targetFrameRate = 60;

        // Turns off multi-touch so only one touch is reported at a time.
        Input.multiTouchEnabled = false;

        //ios iap
        UnlockManager.full_version = ios_full_version.Trim();
        // The iOS ids are written first as the default for every platform, and on Android they are
        // overwritten below.
        UnlockManager.all_content = ios_all_content.Trim();
        UnlockManager.all_level = ios_all_level.Trim();
        UnlockManager.no_ads = ios_no_ads.Trim();
        UnlockManager.downloadLink = ios_download_link.Trim();

        // Init only reads the saved CurrentLv, so calling it before the Android ids are chosen
        // does not affect it.
        UnlockManager.instance.Init();

        //google play iap
        if (Application.platform == RuntimePlatform.Android)
        {
            int platformCode = AndroidHelper.getIapManagerAndroidObject().GetStatic<int>("platformCode");
            // Code 32 selects the Google Play ids, and any other code reported on Android selects
            // the Amazon ids.
            if (platformCode == 32)
            {
                UnlockManager.full_version = gp_full_version.Trim();
                UnlockManager.all_content = gp_all_content.Trim();
                UnlockManager.all_level = gp_all_level.Trim();
                UnlockManager.no_ads = gp_no_ads.Trim();
                UnlockManager.downloadLink = gp_download_link.Trim();
            }
            //amazon
            else
            {
                UnlockManager.full_version = amazon_full_version.Trim();
                UnlockManager.all_content = amazon_all_content.Trim();
                UnlockManager.all_level = amazon_all_level.Trim();
                UnlockManager.no_ads = amazon_no_ads.Trim();
                UnlockManager.downloadLink = amazon_download_link.Trim();
            }
        }

        yield return new WaitForSeconds(0.12f);

        // The saved audio int, 1 by default, becomes the global listener volume, so a stored 0
        // mutes everything.
        AudioListener.volume = PlayerPrefs.GetInt("audio", 1);
        AudioManager.Instance.bgMusicVolume = bgVolume;

        if (!UnlockManager.instance.GetUnlockAllContent())
        {

        }
        // The launch loading screen goes to HomePage, flagged as launch loading with a 2-second
        // next delay.
        Loading loading = Loading.Create("HomePage", 0);
        loading.isLaunchLoading = true;
        loading.nextDelay = 2f;
    }

}
