/// <summary>
/// 主菜单管理
/// </summary>
/// 
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Bone2D;

public class HomePageManager : GamePageManager
{
    [Space]
    public RawImage btnPrivacy;

    [Space]
    public RawImage btnRateUs;

    [Space]
    public RawImage btnPlay;

    [Space]
    public RawImage btnStore;

    [Space]
    public RawImage btnReset;

    [Space]
    public RawImage btnMore;

    public SpriteRenderer bg;

    public string iosPrivacyUrl;
    
    public string androidPrivacyUrl;

    public GameObject logo;
    Texture m_logoTex;
    Texture m_cacheStartpageTex;

    public Armature anim;

    /// <summary>
    /// 开始加载资源
    /// </summary>
    protected override void Init()
    {
        // The Play button starts at zero scale with its Button disabled, so it can neither be seen
        // nor clicked until ShowAnim scales it in and turns the Button back on.
        btnPlay.transform.localScale = Vector3.zero;
        btnPlay.GetComponent<Button>().enabled = false;
    }

    /// <summary>
    /// Shifts the anchored position by the offset rather than setting it, e.g. (10, 0) plus (5, -2)
    /// gives (15, -2).
    /// </summary>
    public void SetAnchorPosOffset(RectTransform rt, Vector2 offset)
    {
        Vector2 pos = rt.anchoredPosition;
        pos += offset;
        rt.anchoredPosition = pos;
    }

    /// <summary>
    /// 设置Texture
    /// </summary>
    public void displayTextures()
    {
    }

    /// <summary>
    /// 预加载资源完成回调
    /// </summary>
    protected override void PreLoadComplete()
    {
        base.PreLoadComplete();
    }

    protected override void OnLoadingRemoved()
    {
        // Animation 8 plays first, and only in its completion callback do index 9 and the button
        // reveal start, so the menu appears after that animation ends.
        anim.PlayAnimationByIndex(8, () =>
        {
            anim.PlayAnimationByIndex(9);

            StartCoroutine(ShowAnim());
        });
    }

    IEnumerator ShowAnim()
    {
        yield return new WaitForSeconds(1f);
        AudioManager.Instance.PlaySoundEffect("Sounds/Home/logo", 1, 1f);
        logo.gameObject.SetActive(true);

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        yield return new WaitForSeconds(3.5f);

        // The five side buttons appear together about 3.5 s after the logo is shown, and Play
        // follows 1.5 s later.
        btnPrivacy.GetComponent<UIEffect>().show();
        btnReset.GetComponent<UIEffect>().show();
        btnRateUs.GetComponent<UIEffect>().show();
        btnStore.GetComponent<UIEffect>().show();
        btnMore.GetComponent<UIEffect>().show();
        yield return new WaitForSeconds(1.5f);

        // Yielding on WaitForCompletion holds the coroutine until Play reaches full scale, so the
        // Button is enabled only once the button is fully shown; it then pulses between 1.0 and
        // 1.1 scale, 0.8 s each way, forever.
        yield return btnPlay.transform.DOScale(Vector3.one * 1.0f, 0.5f).SetEase(Ease.OutBack).WaitForCompletion();
        btnPlay.GetComponent<Button>().enabled = true;
        btnPlay.transform.DOScale(Vector3.one * 1.1f, 0.8f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
    }

    public void OnClickPlay()
    {
        AudioManager.Instance.PlaySoundEffect("Sounds/Home/play", 1f); btnPlay.GetComponentInChildren<ParticleSystem>().Play();
        Loading.Create("StoryPage", 1.2f);
        AudioManager.Instance.StopMusicByPath("Sounds/LV1/raining");
        // The interstitial is skipped when ads were removed by purchase.
        if (!PluginManager.Instance.IsAdRemovedByIAP)
            AdsManager.Instance.ShowAds(AdType.Interstitial);
    }

    public void OnClickReset()
    {
        AlertPopUpController confirmPopup = AlertPopUpController.Create();
        confirmPopup.txtInfo.fontSize +=5 ;
        confirmPopup.Show("Reset all progress?", confirmed =>
        {
            // Progress is reset only on confirmation, and ResetMapLevel puts both the map level
            // and the current level back to 1.
            if (confirmed)
            {
                UnlockManager.instance.ResetMapLevel();
            }
        });
    }

    public void OnClickRateus()
    {
        BasePopUp.Show<RateUsPopUp>("RateUsPopUp");
    }

    public void OnClickPrivacy()
    {
        // Any platform other than the iPhone player, the editor included, gets the Android URL.
        Application.OpenURL(Application.platform == RuntimePlatform.IPhonePlayer ? iosPrivacyUrl : androidPrivacyUrl);
    }

    void OnDisable()
    {
    }
    void Update()
    {
        // Escape is ignored while a loading screen exists, and the instance check stops repeated
        // presses from stacking a second quit dialog.
        if (Loading.current == null && Input.GetKeyDown(KeyCode.Escape))
        {
            if (AlertPopUpController.instance == null)
            {
                AlertPopUpController alertPopUp = AlertPopUpController.Create();
                alertPopUp.Show("Are you sure you want to quit this game?", (result) =>
                {
                    if (result) PluginManager.Instance.QuitGame();
                });
            }
        }
    }
}
