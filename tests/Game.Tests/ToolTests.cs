/*
 * Tests the game's tools, bottom bar and mini-games by building small scenes in code, then driving
 * frames, time and pointer input through EngineHost and checking positions, counts and visibility
 * after each step. Target, Tool, Hold and Level2 build the scene parts. Target makes a slot with a
 * picture, a collider and a hidden Arrow. Tool puts a draggable tool at Home aimed at given
 * colliders. Hold drags a fresh tool onto one target and runs a handler on every hover. Level2
 * lays out the UI, bar, icons and view that a level page expects. Each test runs its actions and
 * waits in a fixed order and ends with NoExceptions.
 */
using System;
using System.Linq;
using Bone2D;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

public class ToolTests : GameTest
{
    /// <summary>
    /// Home is where every tool built by Tool starts, and where the tests expect a released tool to
    /// return. There is the usual target point.
    /// </summary>
    static readonly Vector3 Home = new Vector3(-3, -3, 0), There = new Vector3(2, 1, 0);

    /// <summary>A target as the levels build it: a Slot, its picture (named as it) first, a collider with an Arrow.</summary>
    static Collider2D Target(string name, Vector3 at)
    {
        // The slot object itself carries the SpriteRenderer. The colour test reaches it with
        // GetComponentInParent from the collider, which has no renderer of its own.
        Transform slot = Obj(name, null, typeof(Slot), typeof(SpriteRenderer)).transform;
        slot.position = at;
        // The picture is added before the target child, so it is child 0 and the target child is
        // 1. The hook test relies on this when it takes the slot's last child as the copy the hook
        // adds.
        Obj(name, slot, typeof(SpriteRenderer));
        GameObject target = Obj(name + "Target", slot, typeof(BoxCollider2D));
        // Arrow starts inactive and must be named exactly Arrow, because Tool finds it by that
        // name. The drag test expects it to show only while the tool is held over its target.
        Obj("Arrow", target.transform).SetActive(false);
        return target.GetComponent<Collider2D>();
    }

    CollisionTriggerTool Tool(string name, params Collider2D[] targets)
    {
        // The tool sits under the canvas with an Image and a UGUIDrag beside CollisionTriggerTool.
        // UGUIDrag is the only drag component on the object that the tests later reach as
        // tool.drager.
        var tool = Ui(name, canvas, typeof(Image), typeof(UGUIDrag), typeof(CollisionTriggerTool)).GetComponent<CollisionTriggerTool>();
        tool.transform.position = Home;
        // colliders and draggingTips are parallel: tip i is target i's Arrow. A target without an
        // Arrow child leaves a null entry, because Transform.Find returns null.
        tool.colliders = targets;
        tool.draggingTips = targets.Select(t => t.transform.Find("Arrow")).ToArray();
        return tool;
    }

    /// <summary>Presses the tool and drags it onto the point, holding it there.</summary>
    static void DragOnto(Component tool, Vector3 at) => EngineHost.Drag(Screen(tool.transform), Camera.main.WorldToScreenPoint(at), 10, false);

    /// <summary>Holds a new tool on the target, each hover running the step as a level's OnTool..Hover does.</summary>
    CollisionTriggerTool Hold(Collider2D target, Action<CollisionTriggerTool> step)
    {
        // Every tool made by Hold is named HookTool, whatever step it runs.
        var tool = Tool("HookTool", target);
        // The listener is added before the drag, so the first hover already runs the step. The
        // call counts in the tests include the hovers that happen during the drag frames.
        tool.onHoverCollisionsEvt.AddListener(() => step(tool));
        // Any earlier press is released and a frame passes before the new drag. This lets one test
        // call Hold twice in a row, as the colour test does.
        EngineHost.PointerUp();
        EngineHost.Step();
        // The pointer stays down after the drag, so hovering goes on every frame until the step's
        // handler ends it or the test releases the pointer.
        DragOnto(tool, target.transform.position);
        return tool;
    }

    static CommonToolLogicManager Clm => CommonToolLogicManager.Instance;

    /// <summary>A level scene as its page, bar and view look it up; the level is locked, so the page offers its lock and starts nothing.</summary>
    Level2.LevelPageManager Level2(params string[][] plates)
    {
        // Every object below is created under GameUI on the canvas, at the names and paths the
        // controllers read.
        Transform ui = Ui("GameUI", canvas).transform;
        // The three buttons start active and the two hand tips start inactive, because activeness
        // follows whether the name starts with "Hand".
        foreach (string b in new[] { "HomeBtn", "StoreBtn", "MoreBtnInGame", "HandUITip", "HandClickTip" }) Ui(b, ui, typeof(Image)).SetActive(!b.StartsWith("Hand"));
        // The bar rises to y 416 on the anchor, under the plates.
        Path(ui, "Bottom_Anchor").localPosition = new Vector3(0, -716, 0);
        // The plates' parent sits 400 above an anchor that sits at -716.
        Path(ui, "Bottom_Anchor/BottomPlates").localPosition = new Vector3(0, 400, 0);
        // One Plate is made per array argument. The plates test expects ShowNextPlate to take them
        // in child order and to return false once none is left.
        foreach (string[] tools in plates)
        {
            Transform plate = Ui("Plate", Path(ui, "Bottom_Anchor/BottomPlates")).transform;
            // Each plate starts off to the side at x 768. The plates test expects x to stay at 768
            // for 1.25 s after ShowNextPlate and to reach 0 about 0.8 s later.
            plate.localPosition = new Vector3(768, 0, 0);
            // The left side of the assignment is evaluated first, so childCount already counts the
            // new tool. Three tools therefore land at 150·1−300 = −150, then 0, then 150. Only
            // "ShaverTool" gets ScribbleCleanTool; every other name gets CollisionTriggerTool, and
            // all of them get UIToolCompleteCheck.
            foreach (string tool in tools)
                Ui(tool, plate, typeof(Image), typeof(UGUIDrag), tool == "ShaverTool" ? typeof(ScribbleCleanTool) : typeof(CollisionTriggerTool), typeof(UIToolCompleteCheck))
                    .transform.localPosition = new Vector3(150 * plate.childCount - 300, 0, 0);
            // Plates start hidden; the tests show them only through ShowNextPlate.
            plate.gameObject.SetActive(false);
        }
        // The second bar's CloseBtn starts hidden, and the bar test checks it is still hidden
        // after HideSecondBar.
        GameObject bar = Ui("SecondBar", Path(ui, "Bottom_Anchor"), typeof(SecondScrollView));
        Ui("CloseBtn", bar.transform, typeof(Image)).SetActive(false);
        // The returned Transform is discarded; the call only makes sure the nested
        // ScrollBar/Viewport/Content objects exist under the bar.
        Path(bar.transform, "ScrollBar/Viewport/Content");
        // Both scalpel icons share this ToggleGroup, so turning one on turns the other off.
        GameObject icons = Ui("ScalpelIcons", Path(ui, "Bottom_Anchor/SecondIcons"), typeof(HorizontalLayoutGroup), typeof(ToggleGroup));
        for (int i = 0; i < 2; i++)
        {
            GameObject icon = Ui("Scalpel" + i, icons.transform, typeof(Image), typeof(ToolIconButton), typeof(Toggle));
            // Both icons are IAP-locked, and each gets a Lock child. The bar test expects that
            // child hidden once a purchase succeeds.
            icon.GetComponent<ToolIconButton>().lockType = ToolIconButton.LockType.IAP;
            icon.GetComponent<Toggle>().group = icons.GetComponent<ToggleGroup>();
            icon.transform.localPosition = new Vector3(150 * i, 0, 0);
            Ui("Lock", icon.transform);
            // Each icon gets its own new sprite. This lets the bar test compare by reference
            // (Assert.Same) which icon's sprite reached the scalpel tool.
            Ui("Icon", icon.transform, typeof(Image)).GetComponent<Image>().sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
        }
        // The controller is added only after the whole UI tree exists beneath it.
        ui.gameObject.AddComponent<Level2.GameUIController>();

        GameObject viewObject = Obj("GameView", null);
        // The object is inactive while GameViewController is added and filled in. Unity delays
        // Awake and OnEnable on an inactive object, so they run at the SetActive(true) below, with
        // container, bg and armature already set.
        viewObject.SetActive(false);
        var view = viewObject.AddComponent<Level2.GameViewController>();
        view.container = Obj("Container", viewObject.transform).transform;
        view.bg = Obj("Bg", viewObject.transform).transform;
        view.mainArmature = Add<Armature>("Armature", view.container);
        Path(view.mainArmature.transform, "slots/skullnewPos");
        Path(view.mainArmature.transform, "slots/face/suitmanline");
        // Of the three armature paths, only shaverTarget gets a component: a RenderTexturePainter,
        // which the shaver test finds through the view.
        Path(view.mainArmature.transform, "slots/hair/shaverTarget").gameObject.AddComponent<RenderTexturePainter>();
        viewObject.SetActive(true);

        // The page is added last, after the UI and the view, and the tests reach both through its
        // baseGameUIController and baseGameViewController.
        var page = Obj("LevelPageManager", null).AddComponent<Level2.LevelPageManager>();
        // Several tests expect this particle to be playing after a tool finishes, and the shaver
        // and blood tests also check where it moved.
        page.quanpingsmallParticle = Add<ParticleSystem>("Particle", null);
        return page;
    }

    /// <summary>
    /// The tolerance is 0.01 world units. The failure message shows the actual position.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.01f, $"{actual} is not at {expected}");

    /// <summary>
    /// This reads activeSelf, not activeInHierarchy, so a child counts as shown even if a parent is
    /// hidden. A null child name checks the component's own object. A child name that does not
    /// exist throws, because Find returns null.
    /// </summary>
    static bool Shown(Component c, string child = null) => (child == null ? c.transform : c.transform.Find(child)).gameObject.activeSelf;

    // 1. A tool's drag.
    [Fact]
    public void DraggedToolHoversItsTargetEachFrameGoesBackAndDropsARemovedTarget()
    {
        // target sits at There and other at (3, −2), so the tool's drop point touches only target.
        Collider2D target = Target("tooth", There), other = Target("gum", new Vector3(3, -2, 0));
        var tool = Tool("BrushTool", target, other);
        int hovers = 0, returns = 0;
        // Only hovers whose current collider is target are counted, so the count must stop growing
        // once target is removed.
        tool.onHoverCollisionsEvt.AddListener(() => { if (tool.currentCollider == target) hovers++; });
        tool.drager.OnTweenOverAction += d => returns++;

        DragOnto(tool, There);
        Near(There, tool.transform.position);
        Assert.True(Shown(target, "Arrow"));
        // The baseline is taken after the drag, because the number of hovers during the drag
        // frames is not fixed. The next three frames must add exactly three, one hover per held
        // frame.
        int before = hovers;
        EngineHost.Step(3);
        Assert.Equal(before + 3, hovers);
        EngineHost.PointerUp();
        // The return tween must still be running at 0.25 s and finished by 0.35 s, firing
        // OnTweenOverAction exactly once.
        EngineHost.Run(0.25f);
        Assert.Equal(0, returns);
        EngineHost.Run(0.1f);
        Near(Home, tool.transform.position);
        Assert.Equal(1, returns);
        Assert.False(Shown(target, "Arrow"));

        bool called = false;
        // The callback runs before RemoveCurrentCollider returns, and the target count drops from
        // 2 to 1.
        tool.RemoveCurrentCollider(() => called = true);
        Assert.True(called);
        Assert.Equal(1, tool.targetColliderCount);
        DragOnto(tool, There);
        // After removal, target's Arrow stays hidden and other's Arrow shows during the drag, even
        // though the tool is held at There.
        Assert.False(Shown(target, "Arrow"));
        Assert.True(Shown(other, "Arrow"));
        EngineHost.Step(3);
        Assert.Equal(before + 3, hovers);
        EngineHost.PointerUp();
        EngineHost.Run(0.4f);

        // With dragging turned off, the press-and-drag leaves the tool at Home.
        tool.SetDragEnable(false);
        DragOnto(tool, There);
        Near(Home, tool.transform.position);
        NoExceptions();
    }

    // 2. CommonToolLogicManager's steps.
    [Fact]
    public void EraseFadesTheSlotOutAndDisplayFadesItInThenTheToolReturns()
    {
        var page = Level2();
        // dirt and wound share a point, but each Hold aims its tool at only one of them.
        Collider2D dirt = Target("dirt", There), wound = Target("wound", There);
        Slot slot = dirt.GetComponentInParent<Slot>(), woundSlot = wound.GetComponentInParent<Slot>();
        int calls = 0, done = 0;
        var tool = Hold(dirt, t => { calls++; Clm.HandleErase(t, page, () => done++); });
        // This tops the step count up to 60 hover calls, however many the drag itself produced.
        // The test expects the slot's alpha to be 0.7 at that point.
        EngineHost.Step(60 - calls);
        Assert.Equal(0.7f, slot.color.a, 3);
        Assert.False(Shown(dirt, "Arrow"));
        // The erase must disable the collider within the bound given to RunUntil. By then the step
        // has run 140 or 141 times.
        Assert.True(EngineHost.RunUntil(() => !dirt.enabled, 3));
        Assert.InRange(calls, 140, 141);
        // Half a second after the collider goes off, the slot is fully clear, the tool is back at
        // Home, the finish callback has fired once and the particle is playing.
        EngineHost.Run(0.5f);
        Assert.Equal(Color.clear, slot.color);
        Near(Home, tool.transform.position);
        Assert.Equal(1, done);
        Assert.True(page.quanpingsmallParticle.isPlaying);

        calls = 0;
        // The wound slot is cleared first so that the display's fade back up to alpha 1 can be
        // seen.
        woundSlot.color = Color.clear;
        // With a step of 0.02, the test expects the collider off after 50 or 51 calls, which is
        // consistent with 1 / 0.02 = 50 steps to full alpha.
        tool = Hold(wound, t => { calls++; Clm.HandleDisplaySlot(t, page, () => done++, 0.02f); });
        Assert.True(EngineHost.RunUntil(() => !wound.enabled, 3));
        Assert.InRange(calls, 50, 51);
        Assert.Equal(1f, woundSlot.color.a);
        EngineHost.Run(0.35f);
        Near(Home, tool.transform.position);
        // done is shared by both holds, so it now counts both finishes.
        Assert.Equal(2, done);
        NoExceptions();
    }

    [Fact]
    public void HookSpinsACopyAwayAndCombShowsTheSlotsPicturesInTurn()
    {
        var page = Level2();
        Collider2D tooth = Target("tooth", There), hair = Target("hair", There);
        Transform slot = tooth.transform.parent;
        Slot hairSlot = hair.GetComponentInParent<Slot>();
        int calls = 0, done = 0;
        // The hook must disable its collider after exactly 25 hovers and set the slot's
        // displayIndex to −1.
        var tool = Hold(tooth, t => { calls++; Clm.HandleHookTool(t, page, () => done++); });
        Assert.True(EngineHost.RunUntil(() => !tooth.enabled, 3));
        Assert.Equal(25, calls);
        Assert.Equal(-1, slot.GetComponent<Slot>().displayIndex);
        // The slot's last child is the copy the hook adds after the picture and the target
        // children.
        Transform copy = slot.GetChild(slot.childCount - 1);
        EngineHost.Run(0.3f);
        Assert.NotEqual(0f, copy.localEulerAngles.z);
        Near(Home, tool.transform.position);
        Assert.Equal(1, done);
        EngineHost.Run(0.25f);
        // Unity's == reports a destroyed object as null, so this checks the copy is destroyed
        // within 0.55 s of being taken.
        Assert.True(copy == null);

        calls = 0;
        // The comb moves displayIndex step by step. After 40 calls it is 0, after 20 more it is 1,
        // and when the collider goes off after 200 or 201 calls it is 2.
        tool = Hold(hair, t => { calls++; Clm.HandleCombHair(t, page, () => done++); });
        EngineHost.Step(40 - calls);
        Assert.Equal(0, hairSlot.displayIndex);
        EngineHost.Step(20);
        Assert.Equal(1, hairSlot.displayIndex);
        Assert.True(EngineHost.RunUntil(() => !hair.enabled, 5));
        Assert.InRange(calls, 200, 201);
        Assert.Equal(2, hairSlot.displayIndex);
        EngineHost.Run(0.5f);
        Assert.Equal(Color.clear, hairSlot.color);
        Assert.Equal(2, done);
        NoExceptions();
    }

    [Fact]
    public void MoveToTargetBlocksInputUntilTheToolsTipIsOnTheTargetThenPlaysItsAnimation()
    {
        var page = Level2();
        Collider2D mouth = Target("mouth", There), nose = Target("nose", Vector3.up);
        int arrived = 0, done = 0;
        var tool = Hold(mouth, t => Clm.HandleMoveToTarget(t, page, () => arrived++));
        // Input is blocked from the first hover until the move ends. The tool then stays on the
        // target instead of returning.
        Assert.True(Blocked);
        EngineHost.Run(0.25f);
        Assert.Equal(1, arrived);
        Assert.False(Blocked);
        Near(There, tool.transform.position);

        // Hold builds its own HookTool, so the pump is wired by hand: its Tip, triggerPos and
        // Armature must exist before the drag.
        var pump = Tool("PumpTool", nose);
        Transform tip = Obj("Tip", pump.transform).transform;
        // The tip is offset (0.3, 0.3) from the tool's pivot. The assertion that follows therefore
        // shows that the tip lands on the target, not the pivot.
        tip.position = Home + new Vector3(0.3f, 0.3f, 0);
        pump.drager.triggerPos = tip;
        Armature arm = Add<Armature>("Armature", pump.transform);
        arm.anims = new[] { "use", "standby" };
        pump.onHoverCollisionsEvt.AddListener(() => Clm.HandleMoveToTargetAndPlayAnimation(pump, page, () => done++, "use", "standby"));
        DragOnto(pump, Vector3.up);
        Assert.True(Blocked);
        EngineHost.Run(0.25f);
        // After 0.25 s the tip sits on the target and "use" is playing. After one more second
        // "standby" has taken over, and 0.3 s later the pump is back at Home.
        Near(Vector3.up, tip.position);
        Assert.Equal("use", arm.currentAnimation);
        EngineHost.Run(1f);
        Assert.Equal("standby", arm.currentAnimation);
        Assert.True(page.quanpingsmallParticle.isPlaying);
        EngineHost.Run(0.3f);
        Near(Home, pump.transform.position);
        Assert.Equal(1, done);
        NoExceptions();
    }

    [Fact]
    public void ColourChangeTintsTheSlotOrSpriteOnceAndSendsTheToolBack()
    {
        // The page is not used here; the colour handlers take no page, but the scene parts Level2
        // lays out still exist.
        Level2();
        Collider2D skin = Target("skin", There), skull = Target("skull", There + Vector3.down);
        int each = 0, done = 0;
        // Two tools are held at the same time on targets one unit apart, and both are allowed to
        // finish together.
        var pen = Hold(skin, t => Clm.HandleSlotColorChange(t, Color.red, () => done++, () => each++));
        var saw = Hold(skull, t => Clm.HandleSpriteRenderColorChange(t, Color.blue, () => done++, () => each++));
        EngineHost.Run(0.35f);
        Assert.Equal(Color.red, skin.GetComponentInParent<Slot>().color);
        Assert.Equal(Color.blue, skull.GetComponentInParent<SpriteRenderer>().color);
        // Each callback fired once per tool, not once per hover, so both totals are 2.
        Assert.Equal(new[] { 2, 2 }, new[] { each, done });
        Near(Home, pen.transform.position);
        Near(Home, saw.transform.position);
        NoExceptions();
    }

    // 3. The bottom bar.
    [Fact]
    public void PlatesSlideInAndOutOneAtATimeAndHandTipsShowWhereAsked()
    {
        // Two plates with one tool each.
        var ui = Level2(new[] { "Masklv2Tool" }, new[] { "CottonScissorlv2Tool" }).baseGameUIController;
        EngineHost.Step();
        Transform first = ui.bottomPlatesParent.GetChild(0), second = ui.bottomPlatesParent.GetChild(1);
        // ShowNextPlate returns true while there is a plate left to show.
        Assert.True(ui.ShowNextPlate());
        EngineHost.Run(1.25f);
        Assert.Equal(768f, first.localPosition.x);
        EngineHost.Run(0.8f);
        Assert.Equal(0f, first.localPosition.x, 2);
        Assert.True(ui.ShowNextPlate());
        EngineHost.Run(1.25f);
        // Showing the second plate hides the first within 1.25 s, before the second slides in.
        Assert.False(Shown(first));
        Assert.Equal(768f, second.localPosition.x);
        EngineHost.Run(0.8f);
        Assert.Equal(0f, second.localPosition.x, 2);
        ui.HidePlate();
        EngineHost.Run(1.25f);
        Assert.False(Shown(second));
        // Once the current plate is hidden and no plate is left, ShowNextPlate returns false.
        Assert.False(ui.ShowNextPlate());

        // The hand tip appears at Home, reaches There by 1.25 s, and has faded to alpha 0 a
        // quarter second later.
        ui.ShowHandTip(Home, There, 1f);
        Near(Home, ui.handTip.position);
        EngineHost.Run(1.25f);
        Near(There, ui.handTip.position);
        EngineHost.Run(0.25f);
        Assert.Equal(0f, ui.handTip.GetComponent<Image>().color.a, 2);
        ui.HideHandTip();
        ui.ShowHandClickTip(There);
        // Showing the click tip leaves the hidden drag tip hidden and places the click tip at the
        // given point.
        Assert.False(Shown(ui.handTip));
        Assert.True(Shown(ui.handClickTip));
        Near(There, ui.handClickTip.position);
        ui.HideHandClickTip();
        Assert.False(Shown(ui.handClickTip));
        NoExceptions();
    }

    [Fact]
    public void SecondBarOffersBoughtIconsAClickChangesTheScalpelAndClosingConfirms()
    {
        var page = Level2(new[] { "Scalpel1v2Tool" });
        var ui = page.baseGameUIController;
        var view = (Level2.GameViewController)page.baseGameViewController;
        // The tool lives on a plate that is still hidden, so it is found with includeInactive set
        // to true.
        view.scalpelTool = ui.GetComponentInChildren<CollisionTriggerTool>(true);
        Ui("Tool", view.scalpelTool.transform, typeof(Image));
        EngineHost.Step();
        Transform icon = ui.SecondIcons[0].transform.GetChild(1);
        Assert.True(Shown(icon, "Lock"));
        AppStore.AnswerPaid = true;
        // With AppStore set to answer paid, buying Full_Decora unlocks the icon during the call,
        // so Lock is already hidden on the next line.
        IapPopUp.ShowIap(IapPopUp.IapShopType.Full_Decora).OnClickBuy();
        Assert.False(Shown(icon, "Lock"));

        // Opening the bar blocks input for about 1.45 s and leaves it at y 416.
        ui.ShowSecondBar(0);
        Assert.True(Blocked);
        EngineHost.Run(1.45f);
        Assert.False(Blocked);
        Assert.Equal(416f, ui.secondBar.anchoredPosition.y, 2);
        EngineHost.Run(0.8f);
        // Clicking the icon copies its sprite onto the scalpel tool and turns its toggle on.
        EngineHost.Click(Screen(icon));
        Assert.Same(icon.Find("Icon").GetComponent<Image>().sprite, view.scalpelTool.GetComponent<Image>().sprite);
        Assert.True(icon.GetComponent<Toggle>().isOn);

        // Within 0.85 s of HideSecondBar, the bar and CloseBtn are hidden, the toggle is off,
        // input is free and no Error log line has appeared.
        ui.HideSecondBar();
        EngineHost.Run(0.85f);
        Assert.False(Shown(ui.secondBar));
        Assert.False(Shown(ui.secondBar, "CloseBtn"));
        Assert.False(icon.GetComponent<Toggle>().isOn);
        Assert.False(Blocked);
        Assert.DoesNotContain(EngineHost.Logs, l => l.StartsWith("Error"));
        NoExceptions();
    }

    [Fact]
    public void ToolsInOrderOpenOneAfterAnotherAndLevelsUnlockTheirTools()
    {
        var page = Level2(new[] { "Masklv2Tool", "CottonScissorlv2Tool", "Markpenlv2Tool" });
        var ui = page.baseGameUIController;
        // With in-order use on, only one tool on the plate should be usable at a time.
        page.baseGameViewController.useToolInOrder = true;
        var tools = ui.GetComponentsInChildren<CollisionTriggerTool>(true);
        // Only the first tool gets a target; the others are never dragged.
        tools[0].colliders = new[] { Target("face", There) };
        // Tools 1 and 2 are both IAP-locked, but only tool 2 belongs to the Full_Decora shop.
        tools[1].lockType = tools[2].lockType = BaseTool.LockType.IAP;
        tools[2].iapShopType = IapPopUp.IapShopType.Full_Decora;
        foreach (var tool in tools) Ui("Lock", tool.transform);
        // A tool counts as usable only if it can be dragged and its Image takes raycasts.
        Func<bool[]> usable = () => tools.Select(t => t.drager.canDrag && t.GetComponent<Image>().raycastTarget).ToArray();
        EngineHost.Step();
        ui.ShowNextPlate();
        // 2.1 s covers the 1.25 s wait plus the 0.8 s slide-in of the plate.
        EngineHost.Run(2.1f);
        Assert.Equal(new[] { true, false, false }, usable());

        DragOnto(tools[0], There);
        EngineHost.Run(1.5f);
        Assert.True(tools[0].GetComponent<UIToolCompleteCheck>().Complete);
        // Completing the first tool hands use to the second tool only.
        Assert.Equal(new[] { false, true, false }, usable());
        Assert.Equal(new[] { false, true, true }, tools.Select(t => Shown(t, "Lock")));
        // UnlockLevels hides the second tool's lock, but the Full_Decora tool keeps its lock.
        ui.UnlockLevels();
        Assert.Equal(new[] { false, false, true }, tools.Select(t => Shown(t, "Lock")));
        NoExceptions();
    }

    // 4. TouchTool and UITouchScale.
    [Fact]
    public void TouchToolTakesTapsOnlyOnceTurnedOnEachTapOnce()
    {
        var touch = Add<TouchTool>("Needle", canvas);
        // The event is assigned before the listener is added, so the listener lands on this
        // instance.
        touch.OnTouchDown = new UnityEvent();
        Transform tip = Ui("Tip", touch.transform, typeof(Image), typeof(UITouchScale)).transform;
        int taps = 0;
        touch.OnTouchDown.AddListener(() => taps++);
        EngineHost.Step();
        // A tap before SetTouchEnable(true) is ignored. After it, each click counts exactly one
        // tap.
        EngineHost.Click(Screen(tip));
        Assert.Equal(0, taps);
        touch.SetTouchEnable(true);
        EngineHost.Click(Screen(tip));
        Assert.Equal(1, taps);
        EngineHost.Click(Screen(tip));
        Assert.Equal(2, taps);
        NoExceptions();
    }

    // 5. The shaver, finishing through the view's ShaverFinishEvent as the scene wires it.
    [Fact]
    public void ShaverScrubbedOverMostOfTheHairFinishes()
    {
        var page = Level2(new[] { "ShaverTool", "OtherTool" });
        var shaver = page.baseGameUIController.GetComponentInChildren<ScribbleCleanTool>(true);
        var hair = page.baseGameViewController.GetComponentInChildren<RenderTexturePainter>();
        // The hair is an 8×8 opaque black texture (64 pixels), spanning 2×2 world units, cleaned
        // with a 0.5 brush.
        hair.sourceTexture = new Texture2D(8, 8);
        hair.sourceTexture.SetPixels32(Enumerable.Repeat(new Color32(0, 0, 0, 255), 64).ToArray());
        hair.size = new Vector2(2, 2);
        hair.brushSize = 0.5f;
        shaver.target = hair;
        // The shaver finishes through the view's ShaverFinishEvent, which the test expects to move
        // the particle onto the hair.
        shaver.onCleanFinished.AddListener(((Level2.GameViewController)page.baseGameViewController).ShaverFinishEvent);
        EngineHost.Step();
        page.baseGameUIController.ShowNextPlate();
        EngineHost.Run(2.1f);
        // home is captured after the plate has slid in, because the tool's resting place moves
        // with its plate.
        Vector3 home = shaver.transform.position;

        EngineHost.PointerDown(Screen(shaver.transform));
        // One row moves the pointer through x = −1, −0.75, …, 1 (nine points; 0.25 adds exactly in
        // floats) at height y in the hair's local space.
        Action<float> row = y => { for (float x = -1; x < 1.1f; x += 0.25f) EngineHost.PointerMove(Camera.main.WorldToScreenPoint(hair.transform.TransformPoint(new Vector3(x, y, 0)))); };
        row(-0.75f);
        row(-0.25f);
        EngineHost.Step(19);
        // Two rows clean 60–79% of the hair, and the shaver can still be dragged.
        Assert.InRange(hair.GetCleanRatio(), 0.6f, 0.79f);
        Assert.True(shaver.drager.canDrag);
        row(0.25f);
        EngineHost.Step(9);
        // A third row brings the ratio to 1 and stops dragging. After release the tool returns
        // home and is marked complete.
        Assert.Equal(1f, hair.GetCleanRatio());
        Assert.False(shaver.drager.canDrag);
        EngineHost.PointerUp();
        EngineHost.Run(0.35f);
        Near(home, shaver.transform.position);
        Assert.True(shaver.GetComponent<UIToolCompleteCheck>().Complete);
        Near(hair.transform.position, page.quanpingsmallParticle.transform.position);
        NoExceptions();
    }

    // 6. Find the blood.
    [Fact]
    public void JoystickSteersTheLensOntoEachBloodCellAndTheLastFindEndsTheGame()
    {
        // Two voice clips are registered before the game is built. The test later expects exactly
        // one audio source playing Vo/76.
        Clip("Vo/76", 5);
        Clip("Vo/77", 1);
        var game = Add<FindBloodGame>("FindBloodGame", null);
        game.joystick = Ui("Joystick", canvas, typeof(Image), typeof(JoystickController)).GetComponent<JoystickController>();
        game.joystick.transform.position = new Vector3(-4, -3, 0);
        // The lens is a trigger circle with its own body. The game moves it through maskBody's
        // velocity.
        game.bloodMask = Obj("Lens", null, typeof(BloodMask), typeof(CircleCollider2D), typeof(Rigidbody2D)).GetComponent<BloodMask>();
        game.bloodMask.GetComponent<Collider2D>().isTrigger = true;
        game.maskBody = game.bloodMask.GetComponent<Rigidbody2D>();
        game.bloodParent = Obj("Bloods", null).transform;
        game.bottom = (RectTransform)Ui("Bottom", canvas).transform;
        for (int i = 0; i < 2; i++)
        {
            // The two cells sit at x 1.5 and 3.0. Each has a Slot whose Light starts at scale
            // zero, and the test expects each Light to grow to 1 as its cell is found.
            Obj("Blood" + i, game.bloodParent, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(Blood)).transform.position = new Vector3(1.5f * i + 1.5f, 0, 0);
            Ui("Light", Ui("Slot", game.bottom).transform).transform.localScale = Vector3.zero;
        }
        // Gravity is off for every body, so only the joystick velocity moves anything.
        foreach (var body in UnityEngine.Object.FindObjectsOfType<Rigidbody2D>()) body.gravityScale = 0;
        foreach (Transform cell in game.bloodParent) cell.gameObject.SetActive(false);
        game.handClickTip = (RectTransform)Ui("HandClickTip", canvas).transform;
        game.handClickTip.gameObject.SetActive(false);
        game.particle = Add<ParticleSystem>("Particle", null);
        int done = 0, exits = 0;
        game.OnFindBloodGameDone += () => done++;
        game.OnFindBloodGameExit += () => exits++;
        EngineHost.Step();

        game.StartGame();
        Assert.True(Shown(game.handClickTip));
        // Pressing 25 px right of the joystick's centre gives the lens a velocity of (2, 0) within
        // two frames, turns the lens on and hides the click tip.
        EngineHost.PointerDown(Screen(game.joystick.transform) + new Vector2(25, 0));
        EngineHost.Step(2);
        Near(new Vector2(2, 0), game.maskBody.velocity);
        Assert.True(game.bloodMask.isEnable);
        Assert.False(Shown(game.handClickTip));
        // At 2 units per second for 1.3 s, the lens travels about 2.6 units. Its default
        // 0.5-radius circle then overlaps both cells, so no Blood remains.
        EngineHost.Run(1.3f);
        Assert.Empty(game.bloodParent.GetComponentsInChildren<Blood>());
        Assert.Single(AudioManager.Instance.GetComponents<AudioSource>(), s => s.clip.name == "Vo/76");
        // Releasing stops the lens and turns it off.
        EngineHost.PointerUp();
        EngineHost.Step();
        Assert.Equal(Vector2.zero, game.maskBody.velocity);
        Assert.False(game.bloodMask.isEnable);
        // The first cell shrinks to zero and its Light grows to full scale without ending the
        // game. The second Light finishes 1.6 s later, and only then does the game fire its done
        // event and play the particle at the second cell.
        EngineHost.Run(1.5f);
        Assert.Equal(Vector3.zero, game.bloodParent.GetChild(0).localScale);
        Assert.Equal(Vector3.one, game.bottom.GetChild(0).GetChild(0).localScale);
        Assert.Equal(0, done);
        EngineHost.Run(1.6f);
        Assert.Equal(Vector3.one, game.bottom.GetChild(1).GetChild(0).localScale);
        Assert.Equal(1, done);
        Assert.True(game.particle.isPlaying);
        Near(game.bloodParent.GetChild(1).position, game.particle.transform.position);
        // Close fires the exit event once.
        game.Close();
        Assert.Equal(1, exits);
        NoExceptions();
    }

    // 7. The scene-wired drags (their event triggers call OnDown/OnMove/OnUp) and the small parts.
    static void PointerAt(float x, float y, Action handler)
    {
        // The frame before the handler registers the new pointer position. The frame after lets
        // whatever the handler started run once.
        EngineHost.PointerMove(Camera.main.WorldToScreenPoint(new Vector3(x, y, 0)));
        EngineHost.Step();
        handler();
        EngineHost.Step();
    }

    [Fact]
    public void BandageAndLineDragsRevealThroughTheirMask()
    {
        var bandageMask = Add<SpriteMask>("BandageMask", null);
        var bandage = Add<BandageDrag>("Bandage", bandageMask.transform);
        // The bandage finishes once it has moved 2 units right. Here it reaches x 1 with the mask
        // 1 wide, then finishes at 2.5.
        bandage.targetMoveDistanceX = 2;
        var lineMask = Add<SpriteMask>("LineMask", null);
        var line = Add<LineDrag>("Line", lineMask.transform);
        line.finishTransform = Obj("Finish", lineMask.transform).transform;
        line.finishTransform.localPosition = new Vector3(3, 0, 0);
        int bandaged = 0, first = 0, lined = 0;
        bandage.OnFinished += () => bandaged++;
        line.OnFirstDrag += () => first++;
        line.OnFinished += () => lined++;
        PointerAt(0, 0, bandage.OnDown);

        PointerAt(1, 0, bandage.OnMove);
        Near(Vector3.right, bandage.transform.position);
        Assert.Equal(1f, bandageMask.maskSize.width, 3);
        Assert.Equal(0, bandaged);
        PointerAt(2.5f, 0, bandage.OnMove);
        Assert.Equal(1, bandaged);
        // After OnUp, further moves leave the bandage where it was released.
        bandage.OnUp();
        PointerAt(4, 0, bandage.OnMove);
        Near(new Vector3(2.5f, 0, 0), bandage.transform.position);
        var left = Add<BandageDrag>("Left", bandageMask.transform); // the default -1: a leftward drag
        int leftDone = 0;
        left.OnFinished += () => leftDone++;
        PointerAt(0, 0, left.OnDown);
        PointerAt(0.5f, 0, left.OnMove);
        Assert.Equal(0, leftDone);
        // The left bandage does not finish after moving 0.5 right, but does finish at −1.5.
        PointerAt(-1.5f, 0, left.OnMove);
        Assert.Equal(1, leftDone);

        PointerAt(3, 0, line.OnDown);
        PointerAt(2, 1, line.OnMove);
        // A move backwards along the line, from x 3 to x 2, leaves the line at the origin.
        Assert.Equal(Vector3.zero, line.transform.position);
        PointerAt(3, 4, line.OnMove); // mostly sideways: the part along the line counts
        Near(Vector3.right, line.transform.position);
        PointerAt(4.5f, 1, line.OnMove);
        // The asserted positions match adding each move's rightward change: 2→3 gives 1, then
        // 3→4.5 gives 2.5, then 4.8 gives 2.8.
        Near(new Vector3(2.5f, 0, 0), line.transform.position);
        Assert.Equal(0, lined);
        PointerAt(4.8f, 1, line.OnMove);
        PointerAt(6, 1, line.OnMove);
        // At 2.8 the line finishes. A move to x 6 then leaves both the line and its mask at 2.8,
        // and the first-drag and finished events have each fired once.
        Near(new Vector3(2.8f, 0, 0), line.transform.position);
        Near(new Vector2(2.8f, 0), lineMask.maskSize.position);
        Assert.Equal(new[] { 1, 1 }, new[] { first, lined });
        NoExceptions();
    }

    [Fact]
    public void EyeSeparatorTriggerIconAndMouthViewMoveAsTold()
    {
        var eye = Add<EyeFollowMouse>("Eye", null);
        var separator = Add<SperateTool>("Separator", canvas);
        separator.left = (RectTransform)Ui("Left", separator.transform).transform;
        separator.right = (RectTransform)Ui("Right", separator.transform).transform;
        var tooth = Obj("Tooth", null, typeof(TriggerTarget), typeof(BoxCollider2D)).GetComponent<TriggerTarget>();
        tooth.GetComponent<Collider2D>().isTrigger = true;
        GameObject drug = Obj("Drug", null, typeof(BoxCollider2D), typeof(Rigidbody2D));
        drug.GetComponent<Rigidbody2D>().gravityScale = 0;
        drug.transform.position = new Vector3(3, 0, 0);
        var icon = Add<DisplayIcon>("Icon", null);
        GameObject mouth = Obj("MouthSecondView", null);
        SpriteRenderer shade = Add<SpriteRenderer>("Mask", mouth.transform);
        Transform zoom = Obj("Container", mouth.transform).transform;
        var mouthView = mouth.AddComponent<MouthSecondView>();
        Collider2D entered = null;
        int calls = 0;
        // The tooth trigger stores the last collider that entered it.
        tooth.OnTriggerEnter += c => entered = c;
        EngineHost.Step();

        EngineHost.PointerDown(Camera.main.WorldToScreenPoint(new Vector3(3, 2, 0)));
        separator.OnPick();
        // The drug is moved onto the tooth's trigger at the origin, so the tooth reports the
        // drug's collider.
        drug.transform.position = Vector3.zero;
        mouthView.Show();
        EngineHost.Run(1f);
        Assert.Same(drug.GetComponent<Collider2D>(), entered);
        Assert.Equal(-2f, icon.transform.position.x, 1);
        Assert.Equal(0f, separator.left.localEulerAngles.z, 2);
        Assert.Equal(180f, separator.right.localEulerAngles.z, 2);
        // After Show, the mouth view's shade is at alpha 0.4 and its container at full scale.
        Assert.Equal(0.4f, shade.color.a, 3);
        Assert.Equal(Vector3.one, zoom.localScale);
        EngineHost.Run(2f);
        // The pointer is held at (3, 2), yet the eye ends up within 0.8–1 on each axis.
        Assert.InRange(eye.transform.position.x, 0.8f, 1f);
        Assert.InRange(eye.transform.position.y, 0.8f, 1f);

        EngineHost.PointerUp();
        separator.OnPut();
        separator.OnMoveToTarget(() => calls++);
        mouthView.Close();
        EngineHost.Run(1f);
        // After the pointer is released, the eye goes back to the origin.
        Near(Vector3.zero, eye.transform.position);
        // After OnPut, the arms rest at 123.5° and 55.7°. OnMoveToTarget puts the right arm at x
        // 38 and calls its callback once.
        Assert.Equal(123.5f, separator.left.localEulerAngles.z, 2);
        Assert.Equal(55.7f, separator.right.localEulerAngles.z, 2);
        Assert.Equal(new Vector2(38, 1), new Vector2(separator.right.anchoredPosition.x, calls));
        Assert.Equal(0f, shade.color.a);
        Assert.Equal(Vector3.zero, zoom.localScale);
        separator.OnUse(() => calls++);
        EngineHost.Run(2.6f);
        // OnUse runs for about 2.6 s, ends with the left arm at x −118, and calls the second
        // callback.
        Assert.Equal(new Vector2(-118, 2), new Vector2(separator.left.anchoredPosition.x, calls));
        // OnReset returns both arms to the origin within 0.6 s.
        separator.OnReset();
        EngineHost.Run(0.6f);
        Near(Vector2.zero, separator.left.anchoredPosition);
        Near(Vector2.zero, separator.right.anchoredPosition);
        NoExceptions();
    }
}
