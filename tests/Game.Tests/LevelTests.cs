/*
 * Builds each level's scene by hand through Build, Story, Target and Tool, then plays it as a
 * player would. EngineHost drags tools onto targets, taps the subtitle's Next and the tap targets,
 * and answers the store or rewarded-video prompt. The asserts follow the plates sliding in,
 * progress saved to PlayerPrefs, and the move to MapPage. The level's own types are found by name
 * in the assembly, so one Build serves every LevelN namespace. The fields page, ui, view,
 * container, tap, plates and text are set by Build and Story and read by the play helpers, so
 * Build must run first in every test.
 */
using System;
using System.Linq;
using Bone2D;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The five surgery levels, each from its page (its scene loaded) to level complete: the lock (Level2-5), the
/// start story, the tool steps through their hover handlers, the plates, the finish story, the saved progress
/// and MapPage.
/// </summary>
public class LevelTests : GameTest
{
    /// <summary>
    /// Story reads the role from the second column and the voice path from the fourth.
    /// </summary>
    const string Head = "dir,role,delay,file,text,anim,end,tap,sfx\n";
    /// <summary>
    /// The second line holds Tap in the column the dialogue uses for a tap target, so Story also
    /// makes a Tap object. The third line has no animation.
    /// </summary>
    const string StartCsv = Head + "left,doc,0,Lx/a,Hello,talk,,,\nright,kid,0,Lx/b,Hold him,talk,,Tap,\nleft,doc,0,Lx/c,Go,,,,";
    const string FinishCsv = Head + "left,doc,0,Lx/fa,Well done,talk,,,\nright,kid,0,Lx/fb,Thanks,,,,";

    GamePageManager page;
    BaseGameUIController ui;
    BaseGameViewController view;
    Transform container, tap;
    /// <summary>
    /// A plate whose x is about 0 has slid into place.
    /// </summary>
    Transform[] plates;
    BottomText text;

    /// <summary>
    /// Level n's scene as its code looks it up: the Home/Store/More buttons; the bar with its plates (each 768
    /// right of its place), hand tips, second bar and icons; the subtitle bar; Level1-3's pain-sound player; the view,
    /// inactive until the level starts, with its container, background and stories (CSV, voices, head icons,
    /// the start story's tap target); then the page. The test adds the level's own objects before the first frame.
    /// </summary>
    void Build(int n, int plateCount, string startCsv = StartCsv)
    {
        // Returns null where a level lacks the type. Story then skips that story, which Level5's
        // start story relies on.
        Type T(string name) => typeof(GamePageManager).Assembly.GetType("Level" + n + "." + name);
        foreach (string b in new[] { "HomeBtn", "StoreBtn", "MoreBtnInGame" }) Ui(b, canvas);
        GameObject bar = Ui("GameUI", canvas);
        // Only the names matter here, since Path makes each missing link as a UI object.
        foreach (string p in new[] { "HandUITip", "HandClickTip", "Bottom_Anchor/SecondBar/ScrollBar/Viewport/Content", "Bottom_Anchor/SecondIcons" }) Path(bar.transform, p);
        plates = Enumerable.Range(0, plateCount).Select(i => Path(bar.transform, "Bottom_Anchor/BottomPlates/Plate" + i)).ToArray();
        foreach (Transform p in plates) p.localPosition = new Vector3(768, -250);
        ui = (BaseGameUIController)bar.AddComponent(T("GameUIController"));
        GameObject bt = Ui("BottomText", canvas);
        bt.SetActive(false);
        text = bt.AddComponent<BottomText>();
        text.headIcon = Ui("Head", bt.transform, typeof(Image)).GetComponent<Image>();
        text.txtContent = Ui("Text", bt.transform, typeof(Text)).GetComponent<Text>();
        text.btnNext = Ui("Next", bt.transform, typeof(Image), typeof(Button)).GetComponent<Button>();
        text.btnNext.transform.localPosition = new Vector3(400, -300);
        // Only levels 1 to 3 get the pain player. No clip is registered under pain, and Level1's
        // test expects the resulting log line.
        if (n < 4) Obj("Pain", null, typeof(GameRolePainSoundPlayer)).GetComponent<GameRolePainSoundPlayer>().painSoundPath = "pain";
        GameObject v = Obj("View", null);
        // The view stays inactive until the level opens. The locked levels check that it stays
        // shut.
        v.SetActive(false);
        view = (BaseGameViewController)v.AddComponent(T("GameViewController"));
        view.container = container = Obj("Container", v.transform).transform;
        view.bg = Obj("bg", v.transform).transform;
        Story(T("LevelStartStory"), "startStory", startCsv);
        Story(T("LevelFinishStory"), "finishStory", FinishCsv);
        // The page is added last, after everything it finds already exists.
        page = (GamePageManager)Obj("Page", null, T("LevelPageManager")).GetComponent(T("LevelPageManager"));
        page.quanpingsmallParticle = Add<ParticleSystem>("Particle", null);
    }

    void Story(Type type, string field, string csv)
    {
        if (type == null) return;
        var story = (LevelStoryBase)Obj(field, view.transform, type).GetComponent(type);
        Armature actor = Obj("Actor", story.transform, typeof(Armature)).GetComponent<Armature>();
        actor.anims = new[] { "talk" };
        // Set by reflection on the concrete story type.
        type.GetField("mainArmature").SetValue(story, actor);
        story.csvData = new TextAsset(csv);
        story.bottomText = text;
        // Rows after the header, split on commas. For StartCsv this registers 0.3 s clips Lx/a,
        // Lx/b and Lx/c and makes sprites doc and kid. An empty trailing row would have no fourth
        // column, so the CSVs end without a newline.
        string[][] lines = csv.Split('\n').Skip(1).Select(l => l.Split(',')).ToArray();
        foreach (string[] l in lines) Clip(l[3], 0.3f);
        story.headIcons = lines.Select(l => l[1]).Distinct().Select(r =>
        {
            Sprite s = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            s.name = r;
            return s;
        }).ToArray();
        Set(view, field, story);
        // Only a CSV containing a Tap cell gets the tap target, at world position -5,-2. FinishCsv
        // has none.
        if (!csv.Contains(",Tap,")) return;
        tap = Obj("Tap", null, typeof(CircleCollider2D), typeof(SpriteTouch)).transform;
        tap.position = new Vector3(-5, -2);
    }

    /// <summary>A target as the view holds it: an object (with its slot or picture) and under it the collider of the same name with its Arrow.</summary>
    Transform Target(string name, float x, float y, params Type[] types)
    {
        // The parent sits at x,y in the container. The collider child is returned so that Use and
        // the tools aim at it.
        Transform p = Obj(name, container, types).transform;
        p.localPosition = new Vector3(x, y);
        Transform t = Obj(name, p, typeof(BoxCollider2D), typeof(SpriteRenderer)).transform;
        Obj("Arrow", t);
        return t;
    }

    /// <summary>A tool on plate p, 250 apart: an image dragged by its UGUIDrag, its picture (an armature with these clips, holding "bone") first.</summary>
    T Tool<T>(string name, int p, string anims = "", params Transform[] targets) where T : BaseTool
    {
        GameObject go = Ui(name + "Tool", plates[p], typeof(Image), typeof(UGUIDrag), typeof(T), typeof(UIToolCompleteCheck));
        // childCount already includes this tool, so the first tool on a plate lands at -250, the
        // second at 0, the third at 250 and a fourth at 500.
        go.transform.localPosition = new Vector3(250 * plates[p].childCount - 500, 0);
        Transform art = Ui("Art", go.transform, typeof(Armature)).transform;
        // The empty default splits into one empty clip name.
        art.GetComponent<Armature>().anims = anims.Split(',');
        Ui("bone", art, typeof(Image)).SetActive(false);
        // Collision tools get their targets' colliders. Other tool types ignore targets.
        if (go.GetComponent<T>() is CollisionTriggerTool c) c.colliders = targets.Select(t => t.GetComponent<Collider2D>()).ToArray();
        return go.GetComponent<T>();
    }

    CollisionTriggerTool Tool(string name, int p, string anims, params Transform[] targets) => Tool<CollisionTriggerTool>(name, p, anims, targets);

    /// <summary>The needle's tap area, as TouchTool finds it (the scene gives its OnTouchDown event).</summary>
    static Transform TouchArea(Component tool)
    {
        TouchTool touch = Ui("Touch", tool.transform, typeof(Image), typeof(UITouchScale), typeof(TouchTool)).GetComponent<TouchTool>();
        // No scene serialized this event, so an empty one is supplied for TouchTool.
        touch.OnTouchDown = new UnityEvent();
        return touch.transform;
    }

    /// <summary>A hair canvas full of hair under at, cleaned by a shaver's single stroke.</summary>
    static RenderTexturePainter Hair(Transform at)
    {
        var hair = at.gameObject.AddComponent<RenderTexturePainter>();
        hair.sourceTexture = new Texture2D(4, 4);
        // All 16 pixels start fully opaque.
        hair.sourceTexture.SetPixels32(Enumerable.Repeat(new Color32(0, 0, 0, 255), 16).ToArray());
        hair.size = Vector2.one;
        hair.brushSize = 1;
        return hair;
    }

    /// <summary>Drags the tool from its place onto the target, let go at once (one hover) or held there for hold frames; then waits.</summary>
    static void Use(Component tool, Transform target, int hold = 0, float wait = 1.5f)
    {
        // Drags in 10 steps from the tool to the target. With hold 0 the pointer is released at
        // the end of the drag; otherwise it stays down for hold frames before PointerUp.
        EngineHost.Drag(Screen(tool.transform), Screen(target), 10, hold == 0);
        if (hold > 0)
        {
            EngineHost.Step(hold);
            EngineHost.PointerUp();
        }
        EngineHost.Run(wait);
    }

    static void Taps(Transform t, int n)
    {
        // Each click gets 1.1 s for its reaction before the next one.
        for (int i = 0; i < n; i++)
        {
            EngineHost.Click(Screen(t));
            EngineHost.Run(1.1f);
        }
    }

    static void Tap(Transform t)
    {
        // Fails the test if the target is not shown within 5 s.
        Assert.True(EngineHost.RunUntil(() => t.gameObject.activeInHierarchy, 5));
        EngineHost.Click(Screen(t));
    }

    /// <summary>Waits for the subtitle's next button and taps it.</summary>
    void Next()
    {
        Assert.True(EngineHost.RunUntil(() => text.btnNext.gameObject.activeInHierarchy, 5));
        EngineHost.Click(Screen(text.btnNext.transform));
    }

    /// <summary>The start story's three lines: next, the tap its second line waits for, next; then the bar comes in.</summary>
    void PlayStartStory()
    {
        Next();
        Tap(tap);
        Next();
        // 4 s after the last line, the first plate must have slid from 768 to about 0.
        EngineHost.Run(4);
        Assert.Equal(0, plates[0].localPosition.x, 1);
    }

    /// <summary>The level stays shut until the IAP popup's rewarded video is watched to its end.</summary>
    void OpenByVideo()
    {
        // After 1 s the level is still shut, waiting on the IAP popup.
        EngineHost.Run(1);
        Assert.False(view.gameObject.activeSelf);
        IapPopUp.Instance.OnClickVideo();
        // A video watched to its end (true) opens the view within three frames.
        AdsManager.Instance.FinishPendingVideo(true);
        EngineHost.Step(3);
        Assert.True(view.gameObject.activeSelf);
    }

    /// <summary>Marks the four plate tools done as their never-written handlers would end, by the base view's SetToolDone; the third brings the next plate.</summary>
    void CountDone(BaseTool[] tools)
    {
        for (int i = 0; i < tools.Length; i++)
        {
            view.SendMessage("SetToolDone", tools[i].gameObject);
            EngineHost.Run(2.5f);
            // After the third tool, plate 1 has come in, because Tool<BaseTool> with i / 3 puts
            // three tools on plate 0 and the fourth on plate 1.
            if (i == 2) Assert.Equal(0, plates[1].localPosition.x, 1);
        }
    }

    /// <summary>All tools done, the finish story plays; its end completes level n: progress saved, MapPage loaded.</summary>
    void FinishStoryCompletes(int n, int mapLevel)
    {
        Assert.All(view.tools, t => Assert.True(t.Complete));
        Next();
        Assert.Equal("Well done", text.txtContent.text);
        // The first finish line leaves the map unloaded. Only the last Next leads there.
        Assert.NotEqual("MapPage", SceneManager.GetActiveScene().name);
        Next();
        Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "MapPage", 3));
        // The unlock level varies per level. CurrentLv and the static both become n + 1, and the
        // completion counter is 1 because each test completes exactly one level.
        Assert.Equal(mapLevel, PlayerPrefs.GetInt("UnlockMapLevel"));
        Assert.Equal(n + 1, PlayerPrefs.GetInt("CurrentLv"));
        Assert.Equal(n + 1, UnlockManager.currentLv);
        Assert.Equal(1, PlayerPrefs.GetInt("lv_complete_count"));
        NoExceptions();
    }

    [Fact]
    public void Level1GoesFromItsPageThroughItsStoryAndElevenToolsToLevelComplete()
    {
        Build(1, 4);
        // Inner objects the view looks up by path. Then the three named parts get armatures.
        Path(container, "elison/slots/body/seamers");
        Path(container, "neck_inside/slots/gel/pathPoints/p");
        Path(container, "nerve/bones");
        for (int i = 1; i <= 4; i++) Path(container, "nerve/slots/blood" + i + "/b");
        foreach (string a in new[] { "elison", "neck_inside", "nerve" }) container.Find(a).gameObject.AddComponent<Armature>();
        Transform swab = Target("swab", -5, 3, typeof(Slot)), vamp = Target("vamp", -3.5f, 3, typeof(Slot)), needle = Target("needle", -2, 3),
            mag = Target("mag", -5, 1), swab2 = Target("swab2", 3, 1, typeof(Slot)), oint = Target("oint", 5, 1),
            sc2 = Target("sc2", -5, -1, typeof(Slot)), seam = Target("seam", -3, -1, typeof(SpriteRenderer)), band = Target("band", -1, -1, typeof(Slot));
        // Four bones 1.5 apart on the y 3 row, and four nerves on the y 1 row.
        Transform[] bones = Enumerable.Range(0, 4).Select(i => Target("bone" + i, 1.5f * i, 3)).ToArray();
        Transform[] nerves = Enumerable.Range(1, 4).Select(i => Target("nerve" + i, 1.5f * i - 5, 1, typeof(Slot))).ToArray();
        // Each nerve's parent also gets children named a and end.
        foreach (Transform n in nerves) { Obj("a", n.parent); Obj("end", n.parent); }
        Obj("Mask", oint.parent);
        // The swab slot starts transparent. The swab step must raise its alpha to 1.
        swab.parent.GetComponent<Slot>().color = Color.clear;
        // Eleven tools, three on each of plates 0 to 2 and two on plate 3.
        CollisionTriggerTool swabs = Tool("Swabs", 0, "", swab), vampire = Tool("Vampire", 0, "", vamp), needleTool = Tool("Needle", 0, "0,1,2,3,4,5", needle),
            scissor1 = Tool("Scissor1", 1, "", bones), magnify = Tool("Magnify", 1, "", mag), nerve = Tool("Nerve", 1, "2use,4after_use", nerves),
            swabTool = Tool("Swab", 2, "", swab2), ointment = Tool("Ointment", 2, "3use", oint), scissor2 = Tool("Scissor2", 2, "2open", sc2),
            seamer = Tool("SeamerT", 3, "2close", seam), bigband = Tool("Bigband", 3, "", band);
        Transform touch = TouchArea(needleTool);
        // The tap target shows when its 1 s animation ends, while the second voice still plays; the old voice must not hide the third line.
        Clip("Lx/b", 1.5f);
        // The third voice is 2 s long.
        Clip("Lx/c", 2f);

        // Level 1 has no lock, so three frames open the view.
        EngineHost.Step(3);
        Assert.True(view.gameObject.activeSelf);
        Next();
        Assert.Equal("Hello", text.txtContent.text);
        Assert.Equal("doc", text.headIcon.sprite.name);
        Tap(tap);
        Assert.Equal("kid", text.headIcon.sprite.name);
        Next();
        EngineHost.Run(4);
        // The home button has slid to y -60 and the container is at the origin.
        Assert.Equal(-60, ((RectTransform)ui.btnHome).anchoredPosition.y, 1);
        Assert.Equal(Vector3.zero, container.localPosition);
        Assert.Equal(0, plates[0].localPosition.x, 1);

        // Held on the swab for 110 frames. Afterwards the slot is opaque.
        Use(swabs, swab, 110);
        Assert.Equal(1f, swab.parent.GetComponent<Slot>().color.a);
        Use(vampire, vamp, 150);
        // The needle is dropped on its target, and then its tap area is tapped five times.
        Use(needleTool, needle, 0, 0.5f);
        Taps(touch, 5);
        // 2.5 s for plate 1 to slide in once plate 0's tools are done.
        EngineHost.Run(2.5f);
        Assert.Equal(0, plates[1].localPosition.x, 1);
        // Held on the first bone for 30 frames.
        Use(scissor1, bones[0], 30, 3);
        Assert.Equal(3, scissor1.targetColliderCount); // held on its bone for half a second, it cuts that bone once
        // The remaining bones are cut with single hovers, and all four end inactive.
        foreach (Transform b in bones.Skip(1)) Use(scissor1, b, 0, 3);
        Assert.All(bones, b => Assert.False(b.gameObject.activeSelf));
        Use(magnify, mag, 0, 2);
        // One nerve every 5 s.
        foreach (Transform n in nerves) Use(nerve, n, 0, 5);
        EngineHost.Run(2.5f);
        Use(swabTool, swab2, 80);
        Use(ointment, oint, 0, 2);
        Use(scissor2, sc2, 0, 3);
        EngineHost.Run(2.5f);
        Use(seamer, seam);
        Use(bigband, band, 0, 2);
        // The pain player logs that its path has no clip.
        Assert.True(Logged("no clip at pain"));
        FinishStoryCompletes(1, 2);
    }

    [Fact]
    public void Level2StaysShutUnpaidAndOnceBoughtGoesThroughItsSmokeStoryAndToolsToLevelComplete()
    {
        // A custom start story whose animation cells are 27 and 30. These match the two 0.5 s
        // animations added to the Spine skeleton under the start story.
        Build(2, 4, Head + "left,doc,0,Lx/a,Smoke,27,,,\nright,kid,0,Lx/b,Hold him,30,,Tap,\nleft,doc,0,Lx/c,Go,,,,");
        var view2 = (Level2.GameViewController)view;
        var spine = Obj("Spine", view.transform.Find("startStory"), typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>();
        foreach (string a in new[] { "27", "30" }) spine.skeleton.Data.Animations.Add(new Spine.Animation(a, 0.5f));
        view2.Smoke = Add<ParticleSystem>("Smoke", view.transform);
        view2.Smoke.gameObject.SetActive(false);
        // The main armature and the slot paths the view reaches inside it.
        Transform main = (view.mainArmature = Obj("main", container, typeof(Armature)).GetComponent<Armature>()).transform;
        foreach (string p in new[] { "slots/skullnewPos", "slots/face/suitmanline/slots", "slots/face/suitmanline2", "slots/scalp_wound3/w" }) Path(main, p);
        RenderTexturePainter hair = Hair(Path(main, "slots/hair/shaverTarget"));
        Transform mask = Target("mask", -5, 3), cotton = Target("cotton", -3.5f, 3, typeof(Slot)), pen = Target("pen", -2, 3, typeof(Slot)),
            scalpel = Target("scalpel", -0.5f, 3, typeof(Slot)), cut = Target("cut", 1, 3), saw = Target("saw", 2.5f, 3, typeof(Slot)),
            extractor = Target("extractor", 4, 3, typeof(Slot)), skull = Target("skull", -5, 1), oint = Target("oint", -3, 1),
            clip = Target("clip", -1, 1), weld = Target("weld", 1, 1, typeof(Slot));
        // Four spots, inactive until the skull step. Each forwards its collider to OnSkullTouch.
        Transform spots = Obj("spots", skull.parent).transform;
        spots.gameObject.SetActive(false);
        for (int i = 0; i < 4; i++)
        {
            GameObject spot = Obj("spot" + i, spots, typeof(BoxCollider2D), typeof(SpriteTouch));
            spot.transform.localPosition = new Vector3(1.5f * i, -2);
            spot.GetComponent<SpriteTouch>().onClick.AddListener(() => view2.OnSkullTouch(spot.GetComponent<Collider2D>()));
        }
        CollisionTriggerTool maskTool = Tool("Masklv2", 0, "", mask);
        ScribbleCleanTool shaver = Tool<ScribbleCleanTool>("Shaver", 0);
        shaver.target = hair;
        // The shaver's finish event is wired as the scene would wire it.
        shaver.onCleanFinished.AddListener(view2.ShaverFinishEvent);
        CollisionTriggerTool cottonTool = Tool("CottonScissorlv2", 0, "", cotton), penTool = Tool("Markpenlv2", 1, "", pen),
            scalpelTool = Tool("Scalpel1v2", 1, "", scalpel), scissor = Tool("Scissorlv2", 1, "", cut), chainsaw = Tool("Chainsawlv2", 2, "", saw),
            extractorTool = Tool("Extractorlv2", 2, "", extractor), skullTool = Tool("Skullnewlv2", 2, "", skull),
            ointment = Tool("Ointmentlv2", 3, "2animation,1standby", oint), clipTool = Tool("Cliplv2", 3, "", clip), welding = Tool("Weldinglv2", 3, "", weld);
        // Both tools' art gets a newskin slot.
        Path(scissor.transform, "Art/slots/newskin");
        Path(clipTool.transform, "Art/slots/newskin");

        EngineHost.Run(1);
        Assert.False(view.gameObject.activeSelf);
        // Buy plus a video not watched to its end (false) leave the level shut. The buy sends one
        // all_level request.
        IapPopUp.Instance.OnClickBuy();
        IapPopUp.Instance.OnClickVideo();
        AdsManager.Instance.FinishPendingVideo(false);
        EngineHost.Run(1);
        Assert.Equal(new[] { UnlockManager.all_level }, AppStore.Requests);
        Assert.False(view.gameObject.activeSelf);
        // With AnswerPaid set, a second Buy opens the view within three frames.
        AppStore.AnswerPaid = true;
        IapPopUp.Instance.OnClickBuy();
        EngineHost.Step(3);
        Assert.True(view.gameObject.activeSelf);
        Next();
        // The first line starts the smoke, and the tap turns it off.
        Assert.True(view2.Smoke.isPlaying);
        Tap(tap);
        Assert.False(view2.Smoke.gameObject.activeSelf);
        Next();
        EngineHost.Run(4);
        Assert.Equal(0, plates[0].localPosition.x, 1);

        Use(maskTool, mask, 0, 2.5f);
        // The shaver is held over the hair for 5 frames.
        Use(shaver, hair.transform, 5);
        Use(cottonTool, cotton, 80, 4);
        Use(penTool, pen);
        Use(scalpelTool, scalpel);
        Use(scissor, cut, 0, 6);
        Use(chainsaw, saw);
        Use(extractorTool, extractor, 80);
        Use(skullTool, skull);
        // Each skull spot must be shown before it is tapped.
        foreach (Transform s in spots) Tap(s);
        EngineHost.Run(2.5f);
        Use(ointment, oint, 0, 2);
        Use(clipTool, clip, 0, 2);
        Use(welding, weld, 0, 2);
        // Level 2 saves an unlock level of 6.
        FinishStoryCompletes(2, 6);
    }

    [Fact]
    public void Level3OpensByAWatchedVideoAndGoesThroughItsToolsAndFinishStoryToLevelComplete()
    {
        Build(3, 4);
        var view3 = (Level3.GameViewController)view;
        Armature main = view.mainArmature = Obj("main", container, typeof(Armature)).GetComponent<Armature>();
        // Sixteen clips, a0 to a15.
        main.anims = Enumerable.Range(0, 16).Select(i => "a" + i).ToArray();
        Path(main.transform, "slots/skull_new/skull_new");
        Obj("markline1", main.transform.Find("slots"), typeof(Slot));
        RenderTexturePainter hair = Hair(Path(main.transform, "slots/hair1/shaverTarget"));
        GameObject brain = Obj("brainTouch", Path(main.transform, "slots/brain"), typeof(BoxCollider2D), typeof(SpriteTouch));
        brain.transform.localPosition = new Vector3(4, -1);
        // The brain's collider starts disabled. Its taps come after the chainsaw step.
        brain.GetComponent<BoxCollider2D>().enabled = false;
        brain.GetComponent<SpriteTouch>().onClick.AddListener(() => view3.OnBrainTouchEvent(brain.GetComponent<SpriteTouch>()));
        Transform needle = Target("needle", -5, 3), pen = Target("pen", -3.5f, 3, typeof(Slot)), scalpel = Target("scalpel", -2, 3, typeof(Slot)),
            cut = Target("cut", -0.5f, 3), saw = Target("saw", 1, 3, typeof(Slot)), vamp = Target("vamp", 2.5f, 3, typeof(Slot)),
            electrode = Target("electrode", 4, 3, typeof(Slot)), skull = Target("skull", -5, 1), screw = Target("screw3", -3, 1),
            seam = Target("seam", -1, 1, typeof(Slot)), band = Target("band", 1, 1);
        // A HandUITip under the needle target.
        Obj("HandUITip", needle);
        CollisionTriggerTool needleTool = Tool("Needlelv3", 0, "0,1,2,3,4,5", needle), penTool = Tool("MarkpenLv3", 0, "", pen),
            scalpelTool = Tool("Scalpel1v3", 0, "", scalpel);
        ScribbleCleanTool shaver = Tool<ScribbleCleanTool>("Shaver", 1);
        shaver.target = hair;
        shaver.onCleanFinished.AddListener(view3.ShaverFinishEvent);
        CollisionTriggerTool scissor = Tool("Scissorlv3", 1, "", cut), chainsaw = Tool("Chainsawlv3", 1, "", saw),
            vampire = Tool("Vampirelv3", 2, "", vamp), electrodeTool = Tool("Electrodelv3", 2, "", electrode), skullTool = Tool("Skullnewlv3", 2, "", skull),
            screwDriver = Tool("ScrewDriverlv3", 3, "2use", screw), seamer = Tool("Seamerlv3T", 3, "2close", seam), bandage = Tool("Bandagelv3", 3, "", band);
        Path(scissor.transform, "Art/slots/newskin");
        Transform touch = TouchArea(needleTool);

        OpenByVideo();
        PlayStartStory();
        // The particle is idle until the kill message arrives.
        Assert.False(page.quanpingsmallParticle.isPlaying);
        view.SendMessage("OnKillToothBugDone"); // as KillToothBugPopupController sends it
        Assert.True(page.quanpingsmallParticle.isPlaying);

        Use(needleTool, needle, 0, 0.5f);
        Taps(touch, 5);
        Use(penTool, pen);
        Use(scalpelTool, scalpel, 0, 4);
        Use(shaver, hair.transform, 5);
        Use(scissor, cut, 0, 4);
        Use(chainsaw, saw, 0, 2);
        Taps(brain.transform, 4);
        // After the four brain taps, markline1's display index is -1.
        Assert.Equal(-1, main.transform.Find("slots/markline1").GetComponent<Slot>().displayIndex);
        EngineHost.Run(2.5f);
        Use(vampire, vamp, 80);
        Use(electrodeTool, electrode, 80);
        Use(skullTool, skull, 0, 3);
        Use(screwDriver, screw, 0, 2.5f);
        Use(seamer, seam);
        Use(bandage, band, 0, 2);
        FinishStoryCompletes(3, 4);
        // Level 3 also writes its own Level3 key as 1.
        Assert.Equal(1, PlayerPrefs.GetInt("Level3"));
    }

    /// <summary>
    /// Level4's tool handlers were never written: its plate tools are counted done by the base view's own
    /// SetToolDone (sent as the message the handlers would end in); its jigsaw popup reports back to the view.
    /// </summary>
    [Fact]
    public void Level4OpensByAWatchedVideoAndItsCountedToolsLeadThroughTheFinishStoryToLevelComplete()
    {
        Build(4, 2);
        // Four BaseTools, three on plate 0 and the fourth on plate 1.
        BaseTool[] tools = Enumerable.Range(0, 4).Select(i => Tool<BaseTool>("Step" + i, i / 3)).ToArray();
        // The prefab the jigsaw popup is loaded from.
        EngineHost.RegisterResource("JigsawToothPopup", EngineHost.NewPrefab("JigsawToothPopup", typeof(JigsawSecondPopController)));

        OpenByVideo();
        PlayStartStory();
        ((Level4.GameUIController)ui).ShowJigsawToothPopup(tools[0].transform);
        EngineHost.Run(1);
        // Closing the popup reports back to the view, which starts the page's particle.
        UnityEngine.Object.FindObjectOfType<JigsawSecondPopController>().Close();
        EngineHost.Run(1);
        Assert.True(page.quanpingsmallParticle.isPlaying);
        CountDone(tools);
        FinishStoryCompletes(4, 5);
    }

    [Fact]
    public void ALevelWithoutPlatesStillBringsInItsButtonsAndFreesInput()
    {
        // Level 5 with no plates and no start story. After 3 s the buttons have come in and no
        // BlockLayer remains.
        Build(5, 0, null);
        OpenByVideo();
        EngineHost.Run(3);
        Assert.False(Blocked);
        Assert.Equal(-60, ((RectTransform)ui.btnHome).anchoredPosition.y, 1);
        NoExceptions();
    }

    /// <summary>Level5 has no start story and no tool handlers in src: its plate tools are counted done as in Level4.</summary>
    [Fact]
    public void Level5OpensByAWatchedVideoAndItsCountedToolsLeadThroughTheFinishStoryToLevelComplete()
    {
        Build(5, 2, null);
        BaseTool[] tools = Enumerable.Range(0, 4).Select(i => Tool<BaseTool>("Step" + i, i / 3)).ToArray();

        OpenByVideo();
        // Without a start story, the first plate is in place within 3 s of opening.
        EngineHost.Run(3);
        Assert.Equal(0, plates[0].localPosition.x, 1);
        CountDone(tools);
        FinishStoryCompletes(5, 6);
    }
}
