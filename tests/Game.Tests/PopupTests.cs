/*
 * Tests that level pop-ups open over a built level scene and behave as the player uses them: a
 * bandage designer on level 1, a tooth-bug drug drag on level 3, and queued pop-ups on level 4.
 * Level builds the object tree that a level's start looks up. Each test registers its pop-up
 * prefabs as resources before building the scene, because the pop-ups are shown by resource name.
 * The tests drive time with EngineHost.Step, Run and RunUntil, and drag between screen points from
 * ScreenAt. Every test ends by checking NoExceptions.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PopupTests : GameTest
{
    /// <summary>A level scene as its start looks it up: UI (buttons, hints, a bar with a locked icon, a plate with a
    /// locked tool), the view (inactive until the level starts) with a start story of no lines, pain sounds, page.
    /// viewParts adds what the view's Awake finds.</summary>
    internal static TPage Level<TPage, TUI, TView, TStory>(Action<TView> viewParts = null)
        where TPage : GamePageManager where TUI : BaseGameUIController where TView : BaseGameViewController where TStory : LevelStoryBase
    {
        // GameObject.Find must find a root named Canvas, or reading .transform on the null result
        // throws; every UI piece then hangs under a new GameUI object on it.
        Transform cv = GameObject.Find("/Canvas").transform, ui = Ui("GameUI", cv).transform;
        foreach (string n in new[] { "HomeBtn", "StoreBtn", "MoreBtnInGame", "HandUITip", "HandClickTip" }) Ui(n, ui, typeof(Image));
        Transform anchor = Ui("Bottom_Anchor", ui).transform;
        var icons = Ui("DecoraIcons", Ui("SecondIcons", anchor).transform, typeof(HorizontalLayoutGroup));
        // The chain climbs from the new Lock back to its parent Icon to reach the ToolIconButton
        // and mark it as locked by IAP.
        Ui("Lock", Ui("Icon", icons.transform, typeof(Image), typeof(ToolIconButton)).transform).transform.parent.GetComponent<ToolIconButton>().lockType = ToolIconButton.LockType.IAP;
        var plate = Ui("Plate", Ui("BottomPlates", anchor).transform);
        plate.transform.localPosition = new Vector3(768, 0);
        var tool = Ui("Tool", plate.transform, typeof(Image), typeof(UGUIDrag), typeof(BaseTool));
        // The tool is marked as locked by IAP and given its own Lock child, in the same way as the
        // bar icon above.
        tool.GetComponent<BaseTool>().lockType = BaseTool.LockType.IAP;
        Ui("Lock", tool.transform);
        ui.gameObject.AddComponent<TUI>();

        var viewGo = Obj("GameView", null);
        // A component added to an inactive object does not run Awake until the object is
        // activated, so the view's Awake waits until viewParts has added the parts it searches
        // for.
        viewGo.SetActive(false);
        TView view = viewGo.AddComponent<TView>();
        view.container = Obj("Container", viewGo.transform).transform;
        view.bg = Obj("Bg", viewGo.transform).transform;
        // viewParts runs after container and bg exist, so it can build paths under v.container.
        viewParts?.Invoke(view);
        var text = Ui("BottomText", cv);
        text.SetActive(false);
        var bottom = text.AddComponent<BottomText>();
        bottom.btnNext = Ui("Next", text.transform, typeof(Button)).GetComponent<Button>();
        var story = Add<TStory>("StartStory", viewGo.transform);
        // The CSV has only its header row, so the story parses to zero lines.
        story.csvData = new TextAsset("direction,role,delay,file,text,animation,end,interaction,effects\n");
        story.bottomText = bottom;
        Set(view, "startStory", story);
        Add<GameRolePainSoundPlayer>("PainSound", null).painSoundPath = "pain";
        var page = Add<TPage>("LevelPageManager", null);
        // Later tests check this particle's isPlaying to tell whether a pop-up has sent its result
        // back to the page.
        page.quanpingsmallParticle = Add<ParticleSystem>("Particle", null);
        return page;
    }

    static Level1.LevelPageManager Level1Scene() =>
        Level<Level1.LevelPageManager, Level1.GameUIController, Level1.GameViewController, Level1.LevelStartStory>(v =>
        {
            // Path returns the leaf of a slash-separated path, so each string leaves one root
            // child under the container. The loop below gives each of those roots (elison,
            // neck_inside, nerve) an Armature.
            foreach (string p in new[] { "elison/slots/body/seamers", "neck_inside/slots/gel/pathPoints", "nerve" }) Path(v.container, p);
            foreach (Transform a in v.container) a.gameObject.AddComponent<Bone2D.Armature>();
        });

    static RectTransform Bar(Transform popup, string name, params string[] items)
    {
        // The bar is 600 by 100 and gets one child per name, in order, so Icon(bar, i) returns the
        // i-th name; names may repeat.
        var bar = (RectTransform)Ui(name, popup).transform;
        bar.sizeDelta = new Vector2(600, 100);
        foreach (string item in items) Ui(item, bar);
        return bar;
    }

    /// <summary>The bandage designer's prefab (bars, the bandage on the UI layer, paint canvas, pattern, material,
    /// hand hint), the confirm popup and a pattern file.</summary>
    static Material BandagePrefabs()
    {
        // Streaming assets point at a temp folder so that the pattern lookup finds a real file.
        // The file is written only if it is missing, so later tests reuse it.
        EngineHost.StreamingAssetsPath = System.IO.Path.GetTempPath() + "game-tests-assets";
        string png = EngineHost.StreamingAssetsPath + "/Level1/pattern/decorative_3.png";
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(png));
        // The embedded bytes are the only pattern file; the first bandage test expects it to load
        // as a texture 1 pixel wide.
        if (!File.Exists(png)) File.WriteAllBytes(png, Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="));
        var prefab = EngineHost.NewPrefab("BandagePopup", typeof(RectTransform));
        Transform t = prefab.transform;
        var stickers = Obj("Stickers", t);
        stickers.transform.localScale = Vector3.one * 76.8f;
        var bandage = Obj("Bandage", t, typeof(BoxCollider2D));
        bandage.layer = 5;
        bandage.GetComponent<BoxCollider2D>().size = new Vector2(400, 300);
        var paint = Obj("Paint", t, typeof(SpriteRenderer), typeof(RenderTexturePainter)).GetComponent<RenderTexturePainter>();
        paint.size = new Vector2(600, 400);
        var sticker = Bar(t, "StickerIcons", "Sticker");
        // The sticker icon's sprite uses a texture named star, and the sticker test expects an
        // added sticker to carry that name.
        Ui("Icon", sticker.GetChild(0), typeof(Image)).GetComponent<Image>().sprite = Sprite.Create(new Texture2D(8, 8) { name = "star" }, new Rect(0, 0, 8, 8), Vector2.one / 2);
        var c = prefab.AddComponent<BandagePopupController>();
        c.stickerContainer = stickers.transform;
        c.bandage = bandage.transform;
        c.secondContent = (RectTransform)Ui("Content", t).transform;
        // The test expects the second pen (Pen_15) to set a grey pen colour, the third (Pen_-1) to
        // switch to colourful lines, and the first to return to plain lines.
        c.pencilIcons = Bar(t, "PenIcons", "Pen_1", "Pen_15", "Pen_-1");
        // All three colour icons share the name Tint, yet the third gives its own tint, so the
        // name alone does not pick the colour.
        c.colorIcons = Bar(t, "ColorIcons", "Tint", "Tint", "Tint");
        // Pattern_3 matches decorative_3.png written above; no file is written for Pattern_4.
        c.patternIcons = Bar(t, "PatternIcons", "Pattern_3", "Pattern_4");
        c.stickerIcons = sticker;
        c.bandagePaint = paint;
        c.pattern = Obj("Pattern", t, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        c.handTip = (RectTransform)Ui("Hand", t).transform;
        // The tests read the tint back from this material, which is why BandagePrefabs returns it.
        c.bandageMat = new Material();
        EngineHost.RegisterResource("BandagePopup", prefab);

        // This registers the confirm pop-up that ClearAll asks through in the drawing test.
        AlertPrefab();
        return c.bandageMat;
    }

    /// <summary>
    /// Returns hue, saturation and value in that order; the default after opening is 0, 0, 1.18.
    /// </summary>
    static float[] Tint(Material m) => new[] { m.GetFloat("_Hue"), m.GetFloat("_Saturation"), m.GetFloat("_Value") };
    static GameObject Icon(RectTransform bar, int i) => bar.GetChild(i).gameObject;
    /// <summary>
    /// Counts pixels with any alpha in the painter's sprite, so 0 means an empty canvas and a
    /// larger number means more paint.
    /// </summary>
    static int Painted(RenderTexturePainter p) => p.GetComponent<SpriteRenderer>().sprite.texture.GetPixels32().Count(c => c.a > 0);

    [Fact]
    public void BandagePopupOpensOnLevel1AndSetsPensTintsAndPatterns()
    {
        Material mat = BandagePrefabs();
        var page = Level1Scene();
        var popup = BasePopUp.Show<BandagePopupController>("BandagePopup");

        // After one step the view has not loaded yet, but the material already holds the default
        // tint and the pen bar is still hidden.
        EngineHost.Step();
        Assert.False(page.gameViewController.isLoaded);
        Assert.Equal(new[] { 0f, 0f, 1.18f }, Tint(mat));
        Assert.False(popup.pencilIcons.gameObject.activeSelf);
        // The pen bar appears within one second, and the view has loaded by that point.
        Assert.True(EngineHost.RunUntil(() => popup.pencilIcons.gameObject.activeSelf, 1) && page.gameViewController.isLoaded);
        Assert.Equal(popup.secondContent, popup.pencilIcons.parent);
        Assert.True(popup.handTip.gameObject.activeSelf);
        EngineHost.Run(3.6f);
        // The == null check uses Unity's destroyed-object equality: the hand hint has been
        // destroyed 3.6 seconds after it showed.
        Assert.True(popup.handTip == null);

        popup.ChangePenColor(Icon(popup.pencilIcons, 1));
        Assert.Equal(new Color32(72, 72, 72, 255), (Color32)popup.bandagePaint.penColor);
        popup.ChangePenColor(Icon(popup.pencilIcons, 2));
        Assert.Equal(RenderTexturePainter.PaintType.DrawColorfulLine, popup.bandagePaint.paintType);
        popup.ChangePenColor(Icon(popup.pencilIcons, 0));
        Assert.Equal(RenderTexturePainter.PaintType.DrawLine, popup.bandagePaint.paintType);

        // The third colour icon sets hue 46, saturation 1.27 and value 1.2.
        popup.ChangeBgColor(Icon(popup.colorIcons, 2));
        Assert.Equal(new[] { 46f, 1.27f, 1.2f }, Tint(mat));

        popup.ChangePattern(Icon(popup.patternIcons, 0));
        // The pattern needs two steps to load before the sprite can be checked.
        EngineHost.Step(2);
        Assert.Equal(1, popup.pattern.sprite.texture.width);
        popup.ChangePattern(Icon(popup.patternIcons, 1));
        EngineHost.Step(2);
        Assert.Equal(1, popup.pattern.sprite.texture.width); // no such file: the pattern stays
        NoExceptions();
    }

    static BandagePopupController OpenBandage()
    {
        BandagePrefabs();
        Level1Scene();
        var popup = BasePopUp.Show<BandagePopupController>("BandagePopup");
        // Waits up to a second for the pen bar, then half a second more before any drags.
        EngineHost.RunUntil(() => popup.pencilIcons.gameObject.activeSelf, 1);
        EngineHost.Run(0.5f);
        return popup;
    }

    /// <summary>
    /// Converts a world point to a screen point through Camera.main, which is the form
    /// EngineHost.Drag takes.
    /// </summary>
    static Vector2 ScreenAt(float x, float y) => Camera.main.WorldToScreenPoint(new Vector3(x, y));

    [Fact]
    public void BandageStickersAreCappedTurnGreyOffTheBandageAndGoWhenDroppedOffIt()
    {
        var popup = OpenBandage();
        popup.ShowSecondBar(popup.stickerIcons);
        popup.AddSticker(Icon(popup.stickerIcons, 0));
        EngineHost.Run(0.4f);
        var sticker = popup.stickerContainer.GetChild(0).GetComponent<SpriteRenderer>();
        Assert.Equal("star", sticker.name);

        // The pointer is held while the sticker moves left from (0, 1) to (-1, 0): over the
        // bandage it flips and stays white.
        EngineHost.Drag(ScreenAt(0, 1), ScreenAt(-1, 0), 10, release: false);
        Assert.True(sticker.flipX);
        Assert.Equal(Color.white, sticker.color);
        EngineHost.PointerUp();
        EngineHost.Step(2);
        // On release the sticker settles at (-1.25, 0.25), not at the pointer's (-1, 0).
        Assert.True(Vector2.Distance(new Vector2(-1.25f, 0.25f), sticker.transform.position) < 0.01f);

        // Dragging right to x 4 unflips the sticker and turns it grey off the bandage; once
        // released there, it is gone within a second.
        EngineHost.Drag(ScreenAt(-1.25f, 0.25f), ScreenAt(4, 0), 10, release: false);
        Assert.False(sticker.flipX);
        Assert.Equal(Color.gray, sticker.color);
        EngineHost.PointerUp();
        EngineHost.Run(1);
        Assert.Equal(0, popup.stickerContainer.childCount);

        // After 21 adds only 20 stickers remain, and the refused add logs UI/Error.
        for (int i = 0; i < 21; i++) popup.AddSticker(Icon(popup.stickerIcons, 0));
        Assert.Equal(20, popup.stickerContainer.childCount);
        Assert.True(Logged("UI/Error"));
        NoExceptions();
    }

    [Fact]
    public void BandageDrawsOnlyOnThePenBarOverTheBandageWithNoStoreOpenAndClearAllAsksFirst()
    {
        var popup = OpenBandage();
        var paint = popup.bandagePaint;
        // This drag crosses the bandage while the pen bar is showing, so it paints; the count
        // becomes the baseline.
        EngineHost.Drag(ScreenAt(-1, 0), ScreenAt(1, 0.5f));
        int painted = Painted(paint);
        Assert.True(painted > 0);
        // Three drags should leave the baseline unchanged: one off the bandage, one with the full
        // store open, and one after the pattern bar replaces the pen bar.
        EngineHost.Drag(ScreenAt(3, 0), ScreenAt(3.5f, 1));
        var store = IapPopUp.ShowIap(IapPopUp.IapShopType.Full_Decora);
        EngineHost.Drag(ScreenAt(-1, -1), ScreenAt(1, -1));
        store.Close();
        EngineHost.Run(0.5f);
        popup.ShowSecondBar(popup.patternIcons);
        EngineHost.Drag(ScreenAt(-1, -1), ScreenAt(1, -1));
        Assert.Equal(painted, Painted(paint));

        // Changes tint, pattern and stickers before ClearAll so that both answers can be checked;
        // the first colour icon sets hue 80.
        popup.ChangeBgColor(Icon(popup.colorIcons, 0));
        popup.ChangePattern(Icon(popup.patternIcons, 0));
        popup.ShowSecondBar(popup.stickerIcons);
        popup.AddSticker(Icon(popup.stickerIcons, 0));
        popup.ClearAll();
        // Answering NO keeps the hue, the pattern, the paint and the single sticker.
        AlertPopUpController.instance.OnClickNO();
        EngineHost.Run(1.5f);
        Assert.Equal(80f, popup.bandageMat.GetFloat("_Hue"));
        Assert.NotNull(popup.pattern.sprite);
        Assert.Equal(painted, Painted(paint));
        Assert.Equal(1, popup.stickerContainer.childCount);

        popup.ClearAll();
        // Answering YES resets the tint to its default, drops the pattern sprite, empties the
        // canvas and removes every sticker.
        AlertPopUpController.instance.OnClickYES();
        EngineHost.Run(1.5f);
        Assert.Equal(new[] { 0f, 0f, 1.18f }, Tint(popup.bandageMat));
        Assert.Null(popup.pattern.sprite);
        Assert.Equal(0, Painted(paint));
        Assert.Equal(0, popup.stickerContainer.childCount);
        NoExceptions();
    }

    static KillToothBugPopupController OpenKillToothBug()
    {
        var prefab = EngineHost.NewPrefab("KillToothBugPopup", typeof(RectTransform));
        Transform t = prefab.transform;
        // Drug, Map and BugTarget are 100 by 100 colliders placed left, top and right of the
        // pop-up's centre.
        foreach (var (name, x, y) in new[] { ("Drug", -300, 0), ("Map", 0, 250), ("BugTarget", 300, 0) })
        {
            var target = Ui(name, t, typeof(BoxCollider2D));
            target.transform.localPosition = new Vector3(x, y);
            target.GetComponent<BoxCollider2D>().size = new Vector2(100, 100);
        }
        var drug = t.Find("Drug").gameObject;
        // A kinematic Rigidbody2D with a trigger collider lets the drug report overlaps while it
        // is dragged, without physics moving it.
        foreach (Type type in new[] { typeof(Image), typeof(UGUIDrag), typeof(TriggerTarget), typeof(Rigidbody2D) }) drug.AddComponent(type);
        drug.GetComponent<Rigidbody2D>().isKinematic = true;
        drug.GetComponent<BoxCollider2D>().isTrigger = true;
        var c = prefab.AddComponent<KillToothBugPopupController>();
        c.drugTool = drug.GetComponent<TriggerTarget>();
        c.bugTarget = t.Find("BugTarget");
        c.handUITip = (RectTransform)Ui("HandUITip", t).transform;
        c.doneImg = Ui("Done", t, typeof(Image)).GetComponent<Image>();
        // The done image starts fully clear; after a kill the test expects its alpha to reach 1.
        c.doneImg.color = Color.clear;
        c.doneParticle = Obj("Particle", t, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        EngineHost.RegisterResource("KillToothBugPopup", prefab);

        var page = Level<Level3.LevelPageManager, Level3.GameUIController, Level3.GameViewController, Level3.LevelStartStory>(v =>
            v.mainArmature = Path(v.container, "main/slots/hair1/shaverTarget").parent.parent.parent.gameObject.AddComponent<Bone2D.Armature>());
        EngineHost.Step(3);
        // The pending rewarded video is started and finished with success before the pop-up is
        // shown, as the level 4 test also does.
        IapPopUp.Instance.OnClickVideo();
        AdsManager.Instance.FinishPendingVideo(true);
        EngineHost.Step(3);
        page.uiController.ShowKillToothBugPopup(null);
        var popup = UnityEngine.Object.FindObjectOfType<KillToothBugPopupController>();
        EngineHost.Step(5);
        Assert.True(popup.bugTarget != null); // opening over the level, before any drag, kills nothing
        // Waits up to five seconds for input to be unblocked and for the bug to reach full scale.
        EngineHost.RunUntil(() => !Blocked && popup.bugTarget.localScale == Vector3.one, 5);
        return popup;
    }

    [Fact]
    public void KillToothBugPopupSendsTheDrugBackFromTheMapAndKillsTheBugOnIt()
    {
        var popup = OpenKillToothBug();
        // The page's particle must stay still while the pop-up runs and play only after it closes
        // on a kill.
        var done = Level3.LevelPageManager.Instance.quanpingsmallParticle;
        Assert.Equal(Vector3.one, popup.drugTool.transform.localScale);
        Transform drug = popup.drugTool.transform, bug = popup.bugTarget;
        Vector3 home = drug.position, bugAt = bug.position;

        // The y of 250 / 76.8 aims at the Map, whose local y is 250. Dropped there, the drug half
        // fades and can't be dragged, then returns home and turns white again a second later.
        EngineHost.Drag(Screen(drug), ScreenAt(0, 250 / 76.8f), 10);
        EngineHost.Run(0.5f);
        Assert.InRange(drug.GetComponent<Image>().color.a, 0.1f, 0.9f);
        Assert.False(drug.GetComponent<UGUIDrag>().canDrag);
        EngineHost.Run(1);
        Assert.Equal(home, drug.position);
        Assert.Equal(Color.white, drug.GetComponent<Image>().color);

        // Dropping on the bug blocks input. Within two seconds the bug is destroyed with the drug
        // sitting at its place. The done image and the pop-up's particle follow a second later,
        // and 1.5 seconds after that the pop-up is gone, input is free and the page particle
        // plays.
        EngineHost.Drag(Screen(drug), Screen(bug), 10);
        Assert.True(Blocked);
        EngineHost.Run(2);
        Assert.True(bug == null);
        Assert.Equal(bugAt, drug.position);
        EngineHost.Run(1);
        Assert.Equal(1f, popup.doneImg.color.a);
        Assert.True(popup.doneParticle.isPlaying && !done.isPlaying);
        EngineHost.Run(1.5f);
        Assert.True(popup == null);
        Assert.False(Blocked);
        Assert.True(done.isPlaying);
        NoExceptions();
    }

    [Fact]
    public void KillToothBugPopupClosedEarlySendsNothing()
    {
        var popup = OpenKillToothBug();
        // Closing before any kill destroys the pop-up but leaves the page particle still.
        popup.Close();
        EngineHost.Run(0.5f);
        Assert.True(popup == null);
        Assert.False(Level3.LevelPageManager.Instance.quanpingsmallParticle.isPlaying);
        NoExceptions();
    }

    internal static Level4.LevelPageManager Level4Scene() =>
        Level<Level4.LevelPageManager, Level4.GameUIController, Level4.GameViewController, Level4.LevelStartStory>();

    [Fact]
    public void Level4PopupsOpenOnceTheLevelIsLoadedAndTheJigsawReachesTheView()
    {
        // Each prefab carries only its controller, which is enough for them to open and close.
        EngineHost.RegisterResource("KillMouthBugPopup", EngineHost.NewPrefab("KillMouthBug", typeof(RectTransform), typeof(KillMouthBugPopupController)));
        EngineHost.RegisterResource("MakeToothpastePopup", EngineHost.NewPrefab("Toothpaste", typeof(RectTransform), typeof(MakeToothpastePopupController)));
        EngineHost.RegisterResource("JigsawToothPopup", EngineHost.NewPrefab("Jigsaw", typeof(RectTransform), typeof(JigsawSecondPopController)));
        var page = Level4Scene();
        EngineHost.Step(3);
        page.uiController.ShowKillMouthBugPopup(null);
        page.uiController.ShowMakeToothpastePopup(null);
        page.uiController.ShowJigsawToothPopup(null);
        EngineHost.Step(3);
        // Before the video only one pop_up_open entry is logged, so the three requested pop-ups
        // have not opened yet.
        Assert.Equal(1, EngineHost.Logs.Count(l => l.Contains("pop_up_open")));

        IapPopUp.Instance.OnClickVideo();
        AdsManager.Instance.FinishPendingVideo(true);
        EngineHost.Step(3);
        // Once the video finishes, three more opens are logged.
        Assert.Equal(4, EngineHost.Logs.Count(l => l.Contains("pop_up_open")));
        var jigsaw = UnityEngine.Object.FindObjectOfType<JigsawSecondPopController>();
        EngineHost.Run(0.5f);
        Assert.Equal(Vector3.one, jigsaw.transform.localScale);

        // Closing the kill-mouth-bug pop-up does not start the page particle. Closing the jigsaw
        // starts it, placed at the view container's position.
        UnityEngine.Object.FindObjectOfType<KillMouthBugPopupController>().Close();
        EngineHost.Run(0.5f);
        Assert.False(page.quanpingsmallParticle.isPlaying);
        jigsaw.Close();
        EngineHost.Run(0.5f);
        Assert.True(jigsaw == null);
        Assert.True(page.quanpingsmallParticle.isPlaying);
        Assert.Equal(page.gameViewController.container.position, page.quanpingsmallParticle.transform.position);
        NoExceptions();
    }
}
