using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CoreTests : GameTest
{
    static int Playing(string clip) => AudioManager.Instance.GetComponents<AudioSource>().Count(s => s.clip.name == clip && s.isPlaying);

    [Fact]
    public void SchedulerRunsKeyedTimersEveryFrameByIntervalAndByCountUntilPaused()
    {
        // replaced counts the callback that the second Schedule under the same key should
        // displace, so it must stay 0.
        int frames = 0, seconds = 0, thrice = 0, replaced = 0;
        Scheduler scheduler = Scheduler.Instance;
        scheduler.Schedule("frame", () => frames++);
        scheduler.Schedule("second", 1f, () => replaced++);
        scheduler.Schedule("second", 1f, () => seconds++);
        scheduler.Schedule("three", 0.5f, 3, () => thrice++);

        // Ten frames move the per-frame counter to 10 while the 1 s and 0.5 s timers have not yet
        // come due.
        EngineHost.Step(10);
        Assert.Equal((10, 0, 0), (frames, seconds, thrice));
        EngineHost.Run(2.4f);
        // The counts assume 60 frames a second: 2.4 s add 144 frames (10 + 144 = 154), the 1 s
        // timer fires at 1 and 2 s, and the 0.5 s timer stops after its third call at 1.5 s.
        Assert.Equal((154, 2, 3, 0), (frames, seconds, thrice, replaced));
        Assert.Same(scheduler, Scheduler.Instance);

        // While paused, three seconds must change no counter.
        scheduler.Pause();
        EngineHost.Run(3f);
        Assert.Equal((154, 2, 3), (frames, seconds, thrice));
        scheduler.Resume();
        EngineHost.Run(1f);
        // One more second after Resume adds 60 frames (154 + 60 = 214) and one interval call; the
        // used-up count timer stays at 3.
        Assert.Equal((214, 3, 3), (frames, seconds, thrice));
        NoExceptions();
    }

    [Fact]
    public void EffectsShowAtOnceOrAfterTheirDelayAndDisappearOnTheBroadcast()
    {
        var shown = new List<string>();
        var gone = new List<string>();
        // The four effects differ in one point each: shown at once, shown after a delay, inactive
        // while its delay runs, and left out of the disappear effect.
        UIEffect[] effects = new[] { "Now", "Later", "Inactive", "Kept" }.Select(n => Add<UIEffect>(n, canvas)).ToArray();
        foreach (UIEffect e in effects)
        {
            e.disappearDelay = 0.5f;
            e.OnShowEnd += () => shown.Add(e.name);
            e.OnDisAppearEnd += () => gone.Add(e.name);
        }
        effects[3].showDisAppearEffect = false;
        effects[2].gameObject.SetActive(false);

        effects[0].delayShow(0);
        // With no delay the effect drops to zero scale at once and is expected at full scale
        // within the next 0.5 s.
        Assert.Equal(Vector3.zero, effects[0].transform.localScale);
        effects[1].delayShow(1);
        effects[2].delayShow(1);
        effects[3].delayShow(1);
        EngineHost.Run(0.5f);
        Assert.Equal(new[] { "Now" }, shown);
        Assert.Equal(Vector3.one, effects[0].transform.localScale);
        effects[2].gameObject.SetActive(true);
        EngineHost.Run(1.5f);
        // Inactive is switched back on before its 1 s delay ends, yet the expected list leaves it
        // out of the show callbacks, while Later and Kept report once their delay has passed.
        Assert.Equal(new[] { "Now", "Later", "Kept" }, shown);

        Effect.DisAppearUI();
        // disappearDelay is 0.5 s, so nothing has ended after 0.45 s; by 0.95 s the three effects
        // that take part have ended, and Kept, with showDisAppearEffect off, keeps its full scale.
        EngineHost.Run(0.45f);
        Assert.Empty(gone);
        EngineHost.Run(0.5f);
        Assert.Equal(new[] { "Now", "Later", "Inactive" }, gone);
        Assert.Equal(Vector3.zero, effects[1].transform.localScale);
        Assert.Equal(Vector3.one, effects[3].transform.localScale);
        NoExceptions();
    }

    [Fact]
    public void VoiceDataReadsTheNineColumnsOfEachRowAfterTheHeader()
    {
        // The header row is skipped; the first data row quotes two fields that hold commas, and
        // the second leaves delay, end, interaction and effects empty.
        string csv = "direction,role,delay,file,text,animation,end,interaction,effects\r\n" +
                     "left,Doctor,1.5,Voice/d1,\"Hello, friend\",talk,idle,tap,\"0.5,bomb;1,door\"\r\n" +
                     "right,Kid,,Voice/k1,Ouch,cry,,,\r\n";

        CultureInfo culture = CultureInfo.CurrentCulture;
        // Under de-DE a culture-bound parse would not read "1.5" as one and a half, so the
        // expected 1.5 shows numbers are read apart from the current culture; the culture is put
        // back right after the call.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // a device with a decimal comma
        SoundTimeLinePlayer.TimeLineData[] rows = SoundTimeLinePlayer.Instance.ReadVoiceData(csv);
        CultureInfo.CurrentCulture = culture;

        Assert.Equal(2, rows.Length);
        var a = rows[0];
        Assert.Equal(new[] { "left", "Doctor", "Voice/d1", "Hello, friend", "talk", "idle", "tap" },
            new[] { a.direction, a.role, a.filePath, a.text, a.animation, a.endAnimation, a.interaction });
        Assert.Equal(1.5f, a.delay);
        // Sound effects are delay,path pairs split by semicolons: "0.5,bomb;1,door" gives (0.5,
        // bomb) and (1, door).
        Assert.Equal(new[] { (0.5f, "bomb"), (1f, "door") }, a.soundEffects.Select(e => (e.delay, e.path)));
        var b = rows[1];
        // Empty cells read as 0 for the delay and as empty strings for the text fields, and give
        // no sound effects.
        Assert.Equal(("right", 0f, "Ouch", "", ""), (b.direction, b.delay, b.text, b.endAnimation, b.interaction));
        Assert.Empty(b.soundEffects);
    }

    [Fact]
    public void PainSoundsComeAtRandomIntervalsUntilStoppedAndTreatSoundsCutThem()
    {
        Clip("Sounds/pain", 0.5f);
        Clip("Sounds/treat", 0.5f);
        var role = Add<GameRolePainSoundPlayer>("Role", null);
        (role.minInterval, role.maxInterval, role.painSoundPath, role.treatSoundPath) = (1, 2, "Sounds/pain", "");
        // With the loop not yet started, three seconds must pass without a pain sound.
        EngineHost.Run(3f);
        Assert.Equal(0, Playing("Sounds/pain"));

        GameRolePainSoundPlayer.Instance.StartLoopPainSound();
        var starts = new List<float> { Time.time };
        for (int i = 0; i < 4; i++)
        {
            // Each pain sound must start within 2.1 s, a little over the 2 s maximum interval; the
            // 0.6 s after it lets the 0.5 s clip end so the next start is seen afresh.
            Assert.True(EngineHost.RunUntil(() => Playing("Sounds/pain") == 1, 2.1f));
            starts.Add(Time.time);
            EngineHost.Run(0.6f);
        }
        float[] gaps = starts.Zip(starts.Skip(1), (x, y) => y - x).ToArray();
        // Gaps are held to 1–2 s with 0.05 s of slack for frame stepping, and more than two
        // distinct values among the four gaps show the intervals are drawn anew each time.
        Assert.All(gaps, g => Assert.InRange(g, 1f, 2.05f));
        Assert.True(gaps.Distinct().Count() > 2);

        Assert.True(EngineHost.RunUntil(() => Playing("Sounds/pain") == 1, 2.1f));
        // The treat sound is started while a pain sound plays, and the pain sound must stop at
        // once.
        role.PlayTreatSound("Sounds/treat");
        Assert.Equal((0, 1), (Playing("Sounds/pain"), Playing("Sounds/treat")));

        role.StopLoopPainSound();
        Assert.False(EngineHost.RunUntil(() => Playing("Sounds/pain") > 0, 5f));

        var heard = new List<int>();
        for (int i = 0; i < 7; i++)
        {
            role.RandomPlayTreatSound();
            heard.Add(Playing("Sounds/treat"));
        }
        // No time passes between these calls, so each count is of sources still playing; the
        // expected count rises by one on the fourth and seventh calls.
        Assert.Equal(new[] { 1, 1, 1, 2, 2, 2, 3 }, heard);
        NoExceptions();
    }

    [Fact]
    public void ToolTargetSettingListsToolsAndTargetsThenGivesEachToolItsTargets()
    {
        Transform patient = new GameObject("Patient").transform;
        Collider2D wound = Add<BoxCollider2D>("Wound", patient), wound2 = Add<BoxCollider2D>("Wound", patient), mouth = Add<BoxCollider2D>("Mouth", patient);
        Transform arrow = Obj("Arrow", wound.transform).transform;
        Transform plate = Ui("Plate", canvas).transform;
        CollisionTriggerTool cotton = Ui("Cotton", plate, typeof(UGUIDrag), typeof(CollisionTriggerTool)).GetComponent<CollisionTriggerTool>();
        CollisionTriggerTool pliers = Ui("Pliers", plate, typeof(UGUIDrag), typeof(CollisionTriggerTool)).GetComponent<CollisionTriggerTool>();
        pliers.startDragVoice = "Voice/pliers";
        var setting = Add<ToolTargetSetting>("Setting", null);
        var sound = Add<ToolSoundSetting>("Sound", null);
        var generator = Add<ToolTargetGenerator>("Generator", null);

        // Setting startCheck and stepping one frame runs the check: the three setting objects are
        // renamed, the flag is cleared, and the tools and target colliders are gathered, compared
        // below after sorting because their order is not fixed.
        setting.startCheck = true;
        EngineHost.Step();
        Assert.Equal(("[ToolTargetSetting]", "[ToolSoundSetting]", "[ToolTargetGenerator]"), (setting.name, sound.name, generator.name));
        Assert.False(setting.startCheck);
        Assert.Equal(new[] { cotton.gameObject, pliers.gameObject }.OrderBy(g => g.name), setting.tools.OrderBy(g => g.name));
        Assert.Equal(new[] { wound, wound2, mouth }.Select(c => c.gameObject).OrderBy(g => g.GetHashCode()), setting.targets.OrderBy(g => g.GetHashCode()));
        // Both Wound objects share one name, so the list of target names holds two entries.
        Assert.Equal(new[] { "Mouth", "Wound" }, setting.checkedToolTargetNames.OrderBy(n => n));
        Assert.Equal((1, 0), (setting.toolTarget["Wound"], setting.toolTarget["Mouth"]));

        Assert.Equal(2, setting.toolTargetNames.Length);
        // Names are written through each tool's index in tools, since the order of tools is not
        // fixed.
        setting.toolTargetNames[System.Array.IndexOf(setting.tools, cotton.gameObject)] = "Wound";
        // "Mou" is not a full target name, yet the expectation below gives pliers the Mouth
        // collider.
        setting.toolTargetNames[System.Array.IndexOf(setting.tools, pliers.gameObject)] = "Mou";
        setting.startSetupToolsTarget = true;
        EngineHost.Step();
        Assert.Equal(new[] { wound, wound2 }.OrderBy(c => c.GetHashCode()), cotton.colliders.OrderBy(c => c.GetHashCode()));
        // The Arrow child of the first Wound becomes cotton's dragging tip; pliers, whose Mouth
        // has no child, gets none and has its startDragVoice cleared.
        Assert.Equal(new[] { arrow }, cotton.draggingTips);
        Assert.Equal(new[] { mouth }, pliers.colliders);
        Assert.Empty(pliers.draggingTips);
        Assert.Null(pliers.startDragVoice);
        Assert.True(Logged("Target设置完成!"));

        // Checked again with a new tool and a new target, both at the root: the names stay with their tools.
        Ui("Forceps", null, typeof(UGUIDrag), typeof(CollisionTriggerTool));
        Add<BoxCollider2D>("Loose", null);
        setting.startCheck = true;
        EngineHost.Step();
        // Rechecking must keep each tool's name at that tool's new index rather than reset the
        // list, which grows to three for Forceps.
        Assert.Equal(new[] { "Wound", "Mou" }, new[] { cotton, pliers }.Select(t => setting.toolTargetNames[System.Array.IndexOf(setting.tools, t.gameObject)]));
        Assert.Equal(3, setting.toolTargetNames.Length);
        setting.startSetupToolsTarget = true;
        EngineHost.Step();
        Assert.Equal(new[] { mouth }, pliers.colliders);
        NoExceptions();
    }

    [Fact]
    public void ToggleIconSetGivesEachToggleItsOnGraphicAsFirstChild()
    {
        GameObject check = EngineHost.NewPrefab("Check", typeof(Image));
        // The prefab is scaled 2, so the icon's scale of one below shows the placed copy has its
        // scale reset.
        check.transform.localScale = Vector3.one * 2;
        var set = Add<ToggleIconSet>("Toggles", canvas);
        set.toggleIcon = (RectTransform)check.transform;
        Toggle[] toggles = { Ui("Red", set.transform, typeof(Toggle)).GetComponent<Toggle>(), Ui("Blue", set.transform, typeof(Toggle)).GetComponent<Toggle>() };
        Ui("Label", toggles[0].transform, typeof(Text));

        set.start = true;
        EngineHost.Step(2);
        Assert.False(set.start);
        foreach (Toggle t in toggles)
        {
            Transform icon = t.transform.GetChild(0);
            Assert.Equal("Toggle", icon.name);
            Assert.Same(icon.GetComponent<Image>(), t.graphic);
            Assert.Equal(Vector3.one, icon.localScale);
        }
        // Red's Label stays, after the icon, as a second child.
        Assert.Equal(2, toggles[0].transform.childCount);
        NoExceptions();
    }

    [Fact]
    public void LineRendererTestBuildsAHingedRopeAndKeepsTheLineOnItsBodies()
    {
        Transform hand = new GameObject("Hand").transform;
        hand.position = new Vector3(0, 2, 0);
        var rope = Obj("Rope", null, typeof(LineRenderer), typeof(LineRendererTest)).GetComponent<LineRendererTest>();
        LineRenderer line = rope.GetComponent<LineRenderer>();
        line.positionCount = 3;
        for (int i = 0; i < 3; i++) line.SetPosition(i, new Vector3(i, 0, 0));
        rope.control = hand;
        // Before setupRope the line keeps its points, so one frame leaves point 2 at (2, 0, 0).
        EngineHost.Step();
        Assert.Equal(new Vector3(2, 0, 0), line.GetPosition(2));

        rope.setupRope = true;
        EngineHost.Step();
        // Setup makes one child link per line point, named by index and placed at its point, and
        // hinges each link after the first to the one before.
        Assert.Equal(new[] { "0", "1", "2" }, rope.transform.Cast<Transform>().Select(t => t.name));
        Assert.Equal(new Vector3(1, 0, 0), rope.transform.GetChild(1).position);
        HingeJoint2D hinge = rope.transform.GetChild(2).GetComponent<HingeJoint2D>();
        Assert.Same(rope.transform.GetChild(1).GetComponent<Rigidbody2D>(), hinge.connectedBody);
        Assert.Null(rope.transform.GetChild(0).GetComponent<HingeJoint2D>());

        hand.position = new Vector3(3, 1, 0);
        EngineHost.Run(1f);
        // After a second with the hand moved to (3, 1, 0), point 0 sits on the hand, the other
        // points lie within 0.1 of their links, and the first link stays within 0.8–1.2 of its
        // starting length of 1.
        Assert.Equal(hand.position, line.GetPosition(0));
        for (int i = 1; i < 3; i++)
            Assert.True(Vector3.Distance(line.GetPosition(i), rope.transform.GetChild(i).position) < 0.1f);
        Assert.InRange(Vector3.Distance(line.GetPosition(0), line.GetPosition(1)), 0.8f, 1.2f); // the links keep their length
        NoExceptions();
    }
}
