/*
 * Checks the home page, the story page and the popups they open. Each test builds the scene's
 * objects by hand, advances frames and game time with EngineHost, and then asserts on scale,
 * active state, playing sounds, ad and link requests, and the active scene. The builders HomePage,
 * StoryPage, Summary and UiController return managers with their serialized fields already filled.
 * Load instead defers a build until the named scene has loaded through Loading. Most timed asserts
 * come in pairs, checking the state just before and just after a change, so the Until and Run
 * windows record the game's delays.
 */
using System.Collections.Generic;
using System.Linq;
using Bone2D;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class HomeAndStoryTests : GameTest
{
    /// <summary>
    /// Returns the playing source of a clip registered under path, since Clip names each clip after
    /// its path. A stopped or destroyed source gives null, which is how tests check that a sound
    /// has ended.
    /// </summary>
    static AudioSource Sound(string path) =>
        Object.FindObjectsOfType<AudioSource>().FirstOrDefault(s => s.clip != null && s.clip.name == path && s.isPlaying);

    /// <summary>
    /// Tests compare this name to see which page the game has reached after a transition.
    /// </summary>
    static string Scene => SceneManager.GetActiveScene().name;

    /// <summary>Goes to the scene through Loading; build makes its objects when it loads.</summary>
    void Load(string scene, System.Action build)
    {
        // The handler is added before Loading starts so that it sees the target scene load. It
        // checks the name because other scenes can raise sceneLoaded too. Nothing here removes it.
        SceneManager.sceneLoaded += (s, m) =>
        {
            if (s.name != scene) return;
            // Points the canvas field at a fresh Canvas, scaled as in the constructor, so the
            // build callback places its UI in the loaded scene.
            canvas = Ui("Canvas", null).transform;
            canvas.localScale = Vector3.one / 76.8f;
            build();
        };
        // After three frames the target scene must be active, which the next assert checks.
        Loading.Create(scene, 0);
        EngineHost.Step(3);
        Assert.Equal(scene, Scene);
    }

    /// <summary>
    /// Takes an absolute game time, not a duration. The millisecond of slack absorbs float steps,
    /// and 20 caps the wait, so a time that is never reached does not hang the test.
    /// </summary>
    static void Until(float time) => EngineHost.RunUntil(() => Time.time >= time - 0.001f, 20);

    /// <summary>
    /// Sizes are in canvas units. The default 100 by 100 gives Screen-based clicks something to
    /// hit, and a size of 0 gives an object no area to catch them.
    /// </summary>
    static RectTransform Rect(GameObject go, float x, float y, float w = 100, float h = 100)
    {
        var rt = (RectTransform)go.transform;
        rt.localPosition = new Vector3(x, y, 0);
        rt.sizeDelta = new Vector2(w, h);
        return rt;
    }

    /// <summary>The HomePage scene: the page, its six buttons, the logo and the intro armature.</summary>
    HomePageManager HomePage()
    {
        // The home page opens its alert and rate-us popups from Resources, so both prefabs and the
        // three 2 s clips are registered before the manager's first frame.
        AlertPrefab();
        EngineHost.RegisterResource("RateUsPopUp", EngineHost.NewPrefab("RateUsPopUp", typeof(RectTransform), typeof(RateUsPopUp)));
        foreach (string s in new[] { "Sounds/Home/logo", "Sounds/Home/play", "Sounds/LV1/raining" }) Clip(s, 2);
        // The manager sits outside the canvas. Only its buttons and logo go under it, so their
        // screen positions follow the canvas scale.
        var home = new GameObject("HomePageManager").AddComponent<HomePageManager>();
        RawImage Btn(string name, System.Type t) => Ui(name, canvas, typeof(RawImage), t).GetComponent<RawImage>();
        home.btnPlay = Btn("btnPlay", typeof(Button));
        // OnClickPlay is expected to start this child system, which the Play test finds with
        // GetComponentInChildren.
        Obj("Particle", home.btnPlay.transform, typeof(ParticleSystem));
        home.btnPrivacy = Btn("btnPrivacy", typeof(UIEffect));
        home.btnRateUs = Btn("btnRateUs", typeof(UIEffect));
        home.btnStore = Btn("btnStore", typeof(UIEffect));
        home.btnReset = Btn("btnReset", typeof(UIEffect));
        home.btnMore = Btn("btnMore", typeof(UIEffect));
        home.logo = Ui("Logo", canvas, typeof(RawImage), typeof(LogoController));
        // Starts inactive. The intro test expects it to turn on between 2 s and 2.1 s.
        home.logo.SetActive(false);
        home.anim = Add<Armature>("Anim", null);
        // Makes clip0 to clip9. The intro asserts clip8 at 1 s and clip9 at 1.1 s, so indices up
        // to 9 must exist.
        home.anim.anims = Enumerable.Range(0, 10).Select(i => "clip" + i).ToArray();
        home.androidPrivacyUrl = "https://example.org/privacy";
        return home;
    }

    [Fact]
    public void HomeIntroPlaysTheClipsShowsLogoAndButtonsThenPulsesPlay()
    {
        HomePageManager home = HomePage();
        Transform play = home.btnPlay.transform;
        RawImage[] buttons = { home.btnPrivacy, home.btnReset, home.btnRateUs, home.btnStore, home.btnMore };
        // After one frame the intro has shrunk every button to zero and disabled Play's Button.
        EngineHost.Step();
        Assert.Equal(Vector3.zero, play.localScale);
        Assert.False(home.btnPlay.GetComponent<Button>().enabled);
        Assert.All(buttons, b => Assert.Equal(Vector3.zero, b.transform.localScale));

        // Times are absolute from the test's start. The armature is on clip8 at 1 s and on clip9
        // by 1.1 s.
        Until(1f);
        Assert.Equal("clip8", home.anim.currentAnimation);
        Until(1.1f);
        Assert.Equal("clip9", home.anim.currentAnimation);
        // The logo is still hidden at 2 s and shown by 2.1 s. Its sound is playing by 3.1 s.
        Until(2f);
        Assert.False(home.logo.activeSelf);
        Until(2.1f);
        Assert.True(home.logo.activeSelf);
        Until(3.1f);
        Assert.NotNull(Sound("Sounds/Home/logo"));

        // At 5.6 s the five side buttons are partway through growing in, with scale between 0.1
        // and 0.9.
        Until(5.6f);
        Assert.All(buttons, b => Assert.InRange(b.transform.localScale.x, 0.1f, 0.9f));
        // Play reaches about full size by 7.5 s, but its Button stays disabled until 7.6 s.
        Until(7.5f);
        Assert.InRange(play.localScale.x, 0.9f, 1.1f);
        Assert.False(home.btnPlay.GetComponent<Button>().enabled);
        Until(7.6f);
        Assert.True(home.btnPlay.GetComponent<Button>().enabled);
        // Play then pulses. At 8.3 s its scale sits just under 1.1.
        Until(8.3f);
        Assert.InRange(play.localScale.x, 1.09f, 1.1f);
        NoExceptions();
    }

    [Fact]
    public void PlayGoesToTheStoryPageAfterTheSoundParticleAndAnInterstitial()
    {
        HomePageManager home = HomePage();
        // Music is started first so that the test can see OnClickPlay stop it.
        AudioManager.Instance.PlayMusic("Sounds/LV1/raining", 1);
        EngineHost.Step(3);
        home.OnClickPlay();
        Assert.NotNull(Sound("Sounds/Home/play"));
        Assert.True(home.btnPlay.GetComponentInChildren<ParticleSystem>().isPlaying);
        Assert.Null(Sound("Sounds/LV1/raining"));
        // Exactly one interstitial is requested for the tap.
        Assert.Equal(new[] { AdType.Interstitial }, AdsManager.Instance.Requests);
        // There is no scene change at 1.1 s, and StoryPage is active 0.2 s later.
        EngineHost.Run(1.1f);
        Assert.Equal("", Scene);
        EngineHost.Run(0.2f);
        Assert.Equal("StoryPage", Scene);
        NoExceptions();
    }

    [Fact]
    public void PlayAsksNoInterstitialOnceAdsAreRemoved()
    {
        // The no-ads flag is saved under the product id the constructor sets, before the page is
        // built, so the page sees it from the start.
        PlayerPrefs.SetInt(UnlockManager.no_ads, 1);
        HomePageManager home = HomePage();
        EngineHost.Step(3);
        home.OnClickPlay();
        Assert.Empty(AdsManager.Instance.Requests);
    }

    [Fact]
    public void ResetAsksFirstAndOnlyYesResetsTheMapLevel()
    {
        // Both the saved unlock level and the static current level start at 4, so the test can
        // watch each one return to 1.
        PlayerPrefs.SetInt("UnlockMapLevel", 4);
        UnlockManager.currentLv = 4;
        HomePageManager home = HomePage();
        EngineHost.Step(3);
        home.OnClickReset();
        AlertPopUpController popup = AlertPopUpController.instance;
        // The alert must sit under the test's Canvas and show this text at font size 19.
        Assert.Same(canvas, popup.transform.parent);
        Assert.Equal("Reset all progress?", popup.txtInfo.text);
        Assert.Equal(19, popup.txtInfo.fontSize);
        // No closes the alert within 1.5 s and leaves progress alone. Unity's overloaded null
        // check makes the destroyed popup compare equal to null.
        popup.OnClickNO();
        EngineHost.Run(1.5f);
        Assert.True(popup == null);
        Assert.Equal(4, UnlockManager.instance.GetUnlockMapLevel());

        // A second Reset makes a new alert, so the test reaches it through instance rather than
        // the old reference.
        home.OnClickReset();
        AlertPopUpController.instance.OnClickYES();
        EngineHost.Run(1.5f);
        Assert.Equal(1, UnlockManager.instance.GetUnlockMapLevel());
        Assert.Equal(1, UnlockManager.currentLv);
        NoExceptions();
    }

    [Fact]
    public void RateUsOpensTheStoreAndSavesOnlyWhenRatedAndPrivacyOpensItsPage()
    {
        // The static download link is set before building, because the popup's Rate opens it.
        UnlockManager.downloadLink = "https://example.org/store";
        HomePageManager home = HomePage();
        EngineHost.Step(3);
        home.OnClickRateus();
        // 0.6 s lets the popup be created and shown. Close then takes 0.4 s to remove it.
        EngineHost.Run(0.6f);
        RateUsPopUp popup = Object.FindObjectOfType<RateUsPopUp>();
        Assert.Same(canvas, popup.transform.parent);
        popup.Close();
        EngineHost.Run(0.4f);
        Assert.True(popup == null);
        // Close neither records a rating nor opens a link.
        Assert.False(UnlockManager.instance.GetRateused());
        Assert.Empty(EngineHost.OpenedUrls);

        home.OnClickRateus();
        EngineHost.Run(0.6f);
        popup = Object.FindObjectOfType<RateUsPopUp>();
        popup.OnClickRate();
        EngineHost.Run(0.4f);
        Assert.True(popup == null);
        Assert.True(UnlockManager.instance.GetRateused());
        home.OnClickPrivacy();
        // Rate opened the store link and OnClickPrivacy opened the privacy link, in that order,
        // and Close opened none.
        Assert.Equal(new[] { "https://example.org/store", "https://example.org/privacy" }, EngineHost.OpenedUrls);
        NoExceptions();
    }

    [Fact]
    public void BackKeyAsksOnceToQuitAndYesQuits()
    {
        // Built through Load so that the page runs with HomePage as the active scene.
        Load("HomePage", () => HomePage());
        // Escape pressed while Loading is still up opens no alert. Loading is gone within 1.5 s,
        // and after that Escape asks to quit.
        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.Step();
        Assert.NotNull(Loading.current);
        Assert.Null(AlertPopUpController.instance);
        Assert.True(EngineHost.RunUntil(() => Loading.current == null, 1.5f));
        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.Step();
        AlertPopUpController popup = AlertPopUpController.instance;
        Assert.Equal("Are you sure you want to quit this game?", popup.txtInfo.text);
        // A further Escape while the alert is showing does not add a second alert.
        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.Step();
        Assert.Single(Object.FindObjectsOfType<AlertPopUpController>());
        popup.OnClickYES();
        // The quit request comes between 1.2 s and 1.4 s after Yes, once the alert has closed.
        EngineHost.Run(1.2f);
        Assert.False(EngineHost.QuitRequested);
        EngineHost.Run(0.2f);
        Assert.True(EngineHost.QuitRequested);
        NoExceptions();
    }

    [Fact]
    public void LogoTapSquashesWithTwoSoundsAndTakesNoTapUntilDone()
    {
        Clip("Home/femalelogo0011", 2);
        Clip("Home/logohit", 2);
        GameObject logo = Ui("Logo", canvas, typeof(RawImage), typeof(LogoController));
        var ctl = logo.GetComponent<LogoController>();
        // One frame lets LogoController start before the click.
        EngineHost.Step();
        // A tap disables the controller for the whole squash and starts both sounds at once.
        EngineHost.Click(Screen(logo.transform));
        Assert.False(ctl.enabled);
        Assert.NotNull(Sound("Home/femalelogo0011"));
        Assert.NotNull(Sound("Home/logohit"));
        EngineHost.Run(0.15f);
        // At 0.15 s the logo is wide and short.
        Assert.True(logo.transform.localScale.x > 1 && logo.transform.localScale.y < 1);
        // This tap lands while the controller is disabled. The single logohit source checked below
        // shows that it started no new sound.
        EngineHost.Click(Screen(logo.transform));
        EngineHost.Run(0.15f);
        // At 0.3 s the logo is tall and narrow. By 0.5 s it is back at scale one with the
        // controller enabled again.
        Assert.True(logo.transform.localScale.x < 1 && logo.transform.localScale.y > 1);
        EngineHost.Run(0.2f);
        Assert.True(ctl.enabled);
        Assert.Equal(Vector3.one, logo.transform.localScale);
        Assert.Single(Object.FindObjectsOfType<AudioSource>(), s => s.clip.name == "Home/logohit");
        // Once the controller is enabled again, a tap starts a new squash.
        EngineHost.Click(Screen(logo.transform));
        Assert.False(ctl.enabled);
        NoExceptions();
    }

    [Fact]
    public void AlertPausesEveryDirectorOnceTakesTheFirstAnswerAndGoes()
    {
        AlertPrefab();
        // The two counting directors record how often alerts pause and resume them.
        var directors = new[] { Add<CountingDirector>("A", null), Add<CountingDirector>("B", null) };
        var answers = new List<bool>();
        AlertPopUpController outer = AlertPopUpController.Create();
        outer.Show("Leave?", answers.Add);
        // With two alerts stacked, each director is paused once, not twice.
        AlertPopUpController inner = AlertPopUpController.Create();
        inner.Show("Sure?", answers.Add);
        Assert.All(directors, d => Assert.Equal((1, 0), (d.pauses, d.resumes)));
        EngineHost.Run(1.3f);
        // The inner alert's container has grown to full scale by 1.3 s.
        Assert.Equal(Vector3.one, inner.container.localScale);

        // No and then Yes on the same alert: only the first answer counts. The callback fires only
        // after the close, between 1.25 s and 1.35 s.
        inner.OnClickNO();
        inner.OnClickYES();
        EngineHost.Run(1.25f);
        Assert.True(inner != null);
        Assert.Empty(answers);
        EngineHost.Run(0.1f);
        Assert.True(inner == null);
        Assert.Equal(new[] { false }, answers);
        // Closing the inner alert resumes nothing while the outer one is still open.
        Assert.All(directors, d => Assert.Equal(0, d.resumes));

        // Closing the last alert resumes each director once.
        outer.OnClickYES();
        EngineHost.Run(1.4f);
        Assert.Equal(new[] { false, true }, answers);
        Assert.All(directors, d => Assert.Equal((1, 1), (d.pauses, d.resumes)));

        // A disabled director is not paused by the next alert, so A stays at one pause and B goes
        // to two. That alert is shown with a null callback.
        directors[0].enabled = false;
        AlertPopUpController.Create().Show("Again?", null);
        Assert.Equal((1, 2), (directors[0].pauses, directors[1].pauses));
        NoExceptions();
    }

    /// <summary>
    /// The two lines the summary types, in order.
    /// </summary>
    const string Line1 = "Once upon a time", Line2 = "The end";

    /// <summary>A summary display object (inactive): SummaryDisplayUI with picture panels, SummaryDisplayUI2 without.</summary>
    T Summary<T>(bool panels) where T : MonoBehaviour
    {
        // The start clip is 0.5 s, typing 1 s, voice1 2 s and voice2 1 s. The tests hear voice1
        // with the first line and voice2 with the second, from the soundPath prefix Story/voice.
        Clip("Story/start", 0.5f);
        Clip("Story/type", 1);
        Clip("Story/voice1", 2);
        Clip("Story/voice2", 1);
        GameObject sm = Ui("Summary", canvas);
        // Starts inactive. StoryPage shows it after loading, and the no-pictures test activates it
        // by hand before Show.
        sm.SetActive(false);
        Ui("Mask", sm.transform);
        Ui("FrontBG", sm.transform, typeof(Image));
        // With panels, the text and the pictures sit under BG. Without panels, the text sits
        // directly under TextBG.
        Transform bg = Ui(panels ? "BG" : "TextBG", sm.transform, typeof(Image)).transform;
        Rect(bg.gameObject, 0, 0, 0, 0);
        Rect(Ui("Text", bg, typeof(Text)), 0, 0, 0, 0);
        if (panels)
        {
            Ui("TextBG", bg, typeof(Image));
            Transform display = Ui("Display", Ui("DisplayMask", bg).transform).transform;
            // Two 600-wide pictures placed side by side at x 0 and x 600 inside the display mask.
            Rect(Ui("Picture1", display), 0, 0, 600, 0);
            Rect(Ui("Picture2", display), 600, 0, 600, 0);
        }
        // The summary's own skip button, at 400,-300, away from the page's skip button.
        Rect(Ui("SkipNextBtn", sm.transform, typeof(Image), typeof(UITouchScale)), 400, -300);
        T summary = sm.AddComponent<T>();
        // Set uses reflection, so these names must match the component's fields exactly. Otherwise
        // GetField returns null and SetValue throws.
        Set(summary, "startSoundPath", "Story/start");
        Set(summary, "soundPath", "Story/voice");
        Set(summary, "typeSoundPath", "Story/type");
        Set(summary, "displayStrings", new List<string> { Line1, Line2 });
        return summary;
    }

    /// <summary>The StoryPage scene: the page, its skip button, the UI controller and the summary display.</summary>
    StoryPageManager StoryPage()
    {
        var page = Add<StoryPageManager>("StoryPageManager", null);
        page.btnSkip = Ui("btnSkip", canvas, typeof(Image), typeof(Button)).GetComponent<Image>();
        // The page's skip goes to the opposite corner, and its click is wired here as the scene
        // would wire it.
        Rect(page.btnSkip.gameObject, -400, 300);
        page.btnSkip.GetComponent<Button>().onClick.AddListener(page.OnClickSkip);
        page.uiController = UiController();
        // The pictured summary, still inactive, which the page shows once it starts.
        page.prevSmDisplay = Summary<SummaryDisplayUI>(true);
        return page;
    }

    StoryUIController UiController()
    {
        GameObject ui = Ui("UI", canvas);
        // HandUITip has zero size, so it catches no clicks over the story.
        Rect(Ui("HandUITip", ui.transform, typeof(Image)), 0, 0, 0, 0);
        Ui("HandClickTip", ui.transform);
        Ui("btnSkip", Ui("Right_Top_Anchor", ui.transform).transform);
        return ui.AddComponent<StoryUIController>();
    }

    [Fact]
    public void StorySummaryTypesEachLineWithItsVoiceThenGoesToTheMap()
    {
        StoryPageManager page = null;
        // page is assigned inside the build callback, once StoryPage has loaded.
        Load("StoryPage", () => page = StoryPage());
        // The summary is still hidden at 0.9 s, and Loading is gone by 1.1 s.
        EngineHost.Run(0.9f);
        Assert.False(page.prevSmDisplay.gameObject.activeSelf);
        Assert.True(EngineHost.RunUntil(() => Loading.current == null, 0.2f));
        // By about 5.3 s the first voice and the typing sound play, and text is a partial prefix
        // of Line1.
        EngineHost.Run(4.2f);
        Text text = page.prevSmDisplay._nextText;
        Assert.NotNull(Sound("Story/voice1"));
        Assert.NotNull(Sound("Story/type"));
        Assert.StartsWith(text.text, Line1);
        Assert.InRange(text.text.Length, 1, Line1.Length - 1);
        // Line1 is complete 1.5 s later. Half a second after that, voice2 plays and Line2 is being
        // typed.
        EngineHost.Run(1.5f);
        Assert.Equal(Line1, text.text);
        EngineHost.Run(0.5f);
        Assert.NotNull(Sound("Story/voice2"));
        Assert.StartsWith(text.text, Line2);
        // After the last line the game reaches MapPage within 2.5 s, and neither an AudioHelper
        // nor the typing sound survives the change.
        Assert.True(EngineHost.RunUntil(() => Scene == "MapPage", 2.5f));
        Assert.Null(Object.FindObjectOfType<AudioHelper>());
        Assert.Null(Sound("Story/type"));
        NoExceptions();
    }

    [Fact]
    public void SummarySkipButtonGoesToTheMapAtOnceWithTheSoundsStopped()
    {
        // Built without Load. After 5 s the first voice is playing.
        StoryPageManager page = StoryPage();
        EngineHost.Run(5f);
        AudioSource voice = Sound("Story/voice1");
        Assert.NotNull(voice);
        // Clicking the summary's own skip destroys the voice source at once, stops typing, and
        // reaches MapPage within 0.1 s.
        EngineHost.Click(Screen(page.prevSmDisplay._btnSkip.transform));
        Assert.True(voice == null);
        Assert.Null(Sound("Story/type"));
        Assert.True(EngineHost.RunUntil(() => Scene == "MapPage", 0.1f));
        NoExceptions();
    }

    [Fact]
    public void SkipButtonGoesAfterAPauseAndTakesOneClick()
    {
        StoryPageManager page = StoryPage();
        EngineHost.Run(5f);
        Assert.NotNull(Sound("Story/type"));
        page.btnSkip.transform.localScale = Vector3.one; // shown, as ShowSkip (which nothing calls) would
        // Two clicks in a row on the page's skip button.
        EngineHost.Click(Screen(page.btnSkip.transform));
        EngineHost.Click(Screen(page.btnSkip.transform));
        // No Loading exists half a second after the click, so the skip waits first. MapPage
        // follows within 0.3 s, with only one Loading made for the two clicks.
        EngineHost.Run(0.5f);
        Assert.True(Loading.current == null);
        Assert.True(EngineHost.RunUntil(() => Scene == "MapPage", 0.3f));
        Assert.Single(Object.FindObjectsOfType<Loading>());
        Assert.Null(Sound("Story/type"));
        NoExceptions();
    }

    [Fact]
    public void SummaryWithoutPicturesTypesItsLinesAndFinishesOnce()
    {
        // The version without panels, activated and shown by hand, with OnFinished counted.
        var summary = Summary<SummaryDisplayUI2>(false);
        int finished = 0;
        summary.OnFinished += () => finished++;
        summary.gameObject.SetActive(true);
        summary.Show();
        EngineHost.Run(4.2f);
        Assert.NotNull(Sound("Story/voice1"));
        Assert.InRange(summary._nextText.text.Length, 1, Line1.Length - 1);
        EngineHost.Run(2f);
        Assert.StartsWith(summary._nextText.text, Line2);
        EngineHost.Run(2f);
        Assert.Equal(Line2, summary._nextText.text);
        // By 8.2 s Line2 is complete, OnFinished has fired exactly once, and typing has stopped.
        Assert.Equal(1, finished);
        Assert.Null(Sound("Story/type"));
        NoExceptions();
    }

    /// <summary>
    /// A header and four lines, read by column position. The second line names Toy in the
    /// interaction column, which is the object the player must tap before the story goes on.
    /// </summary>
    const string Dialogue = "direction,role,delay,file,text,animation,end,interaction,sounds\n"
        + "left,doctor,,Voice/1,Hello,talk,,,\n"
        + "right,kid,,Voice/2,Give me the toy,cry,,Toy,\n"
        + "left,doctor,,Voice/3,Thanks,wave,,,\n"
        + "right,kid,,Voice/4,Bye,cry,,,\n";

    [Fact]
    public void StoryDialoguePlaysItsLinesWithTapsAndEndsAfterTheLast()
    {
        var page = Add<StoryPageManager>("StoryPageManager", null);
        page.enabled = false; // its summary is another job
        page.uiController = UiController();
        // Sits at world position 3,2 with a collider so that clicks at its screen point hit it. It
        // is inactive after the first frame.
        GameObject toy = Obj("Toy", null, typeof(CircleCollider2D), typeof(SpriteTouch));
        toy.transform.position = new Vector3(3, 2, 0);
        for (int i = 1; i <= 4; i++) Clip("Voice/" + i, 1);

        // The subtitle bar starts inactive and is shown for each line.
        GameObject bar = Ui("BottomText", canvas);
        bar.SetActive(false);
        var bottom = bar.AddComponent<BottomText>();
        bottom.headIcon = Ui("Head", bar.transform, typeof(Image)).GetComponent<Image>();
        Rect(bottom.headIcon.gameObject, -300, -300);
        bottom.txtContent = Ui("Text", bar.transform, typeof(Text)).GetComponent<Text>();
        // The text catches no raycasts, so clicks pass through it.
        bottom.txtContent.raycastTarget = false;
        bottom.btnNext = Ui("Next", bar.transform, typeof(Image), typeof(Button)).GetComponent<Button>();
        Rect(bottom.btnNext.gameObject, 400, -300);

        GameObject storyGo = Obj("Story", null);
        var doctor = Add<Armature>("Doctor", storyGo.transform);
        doctor.anims = new[] { "talk", "wave" };
        var kid = Add<Armature>("Kid", storyGo.transform);
        kid.anims = new[] { "cry" };
        var story = storyGo.AddComponent<StoryPage1.LevelStartStory>();
        story.csvData = new TextAsset(Dialogue);
        story.bottomText = bottom;
        // One head icon per CSV role, named after the role the asserts compare against.
        story.headIcons = new[] { "doctor", "kid" }.Select(n => Sprite.Create(new Texture2D(1, 1) { name = n }, new Rect(0, 0, 1, 1), Vector2.zero)).ToArray();
        int ended = 0;
        story.OnStoryEnd += () => ended++;
        EngineHost.Step();
        Assert.False(toy.activeSelf);

        story.StartStory();
        void Line(string text, bool right, string head, string voice)
        {
            Assert.Equal(text, bottom.txtContent.text);
            // Lines spoken on the right put the head icon at positive x.
            Assert.Equal(right, bottom.headIcon.rectTransform.anchoredPosition.x > 0);
            Assert.Equal(head, bottom.headIcon.sprite.name);
            Assert.NotNull(Sound(voice));
        }
        EngineHost.Run(0.6f);
        Line("Hello", false, "doctor", "Voice/1");
        Assert.Equal("talk", doctor.currentAnimation);
        // Only the speaker is shown: the kid stays at zero scale during the doctor's line.
        Assert.Equal(Vector3.zero, kid.transform.localScale);
        EngineHost.Run(1f);
        // Two clicks on Next advance by a single line.
        EngineHost.Click(Screen(bottom.btnNext.transform));
        EngineHost.Click(Screen(bottom.btnNext.transform));
        EngineHost.Run(0.4f);
        Line("Give me the toy", true, "kid", "Voice/2");
        Assert.Equal(Vector3.one, kid.transform.localScale);
        // A click on the toy before it is shown changes nothing. After 1 s the bar hides and the
        // toy appears with the hand tip over it.
        EngineHost.Click(Screen(toy.transform));
        EngineHost.Run(1f);
        Assert.False(bar.activeSelf);
        Assert.True(toy.activeSelf);
        Assert.True(page.uiController.handClickTip.gameObject.activeSelf);
        Assert.Equal(toy.transform.position, page.uiController.handClickTip.position);

        // Tapping the shown toy hides it and the hand tip, then moves on to the third line.
        EngineHost.Click(Screen(toy.transform));
        Assert.False(toy.activeSelf);
        Assert.False(page.uiController.handClickTip.gameObject.activeSelf);
        EngineHost.Run(0.4f);
        Line("Thanks", false, "doctor", "Voice/3");
        Assert.Equal("wave", doctor.currentAnimation);
        GameObject tool = Obj("Tool", null), face = Obj("Face", null);
        // OnHoverFace hides both objects it is given.
        story.OnHoverFace(tool, face);
        Assert.False(tool.activeSelf || face.activeSelf);
        EngineHost.Run(0.4f);
        Line("Bye", true, "kid", "Voice/4");

        // The story does not end by itself after the last line. The next Next click fires
        // OnStoryEnd once, hides the bar and destroys the story component.
        EngineHost.Run(1f);
        Assert.Equal(0, ended);
        EngineHost.Click(Screen(bottom.btnNext.transform));
        Assert.Equal(1, ended);
        Assert.False(bar.activeSelf);
        Assert.True(story == null);
        EngineHost.Run(1f);
        NoExceptions();
    }
}
