/*
 * Tests how UnlockManager saves purchases, map progress, counters and timed video unlocks in
 * PlayerPrefs, and how locked icons, sprites and tools react to taps and drags. ReloadPrefs is
 * called between saves and checks so that the checks read stored values back, as at a later
 * launch. Scene tests build lockable objects with Lockable and Lockables, act on them through Use,
 * and count in acts each action that gets past a lock. Each video row resets acts after its check.
 */
using System;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UnlockTests : GameTest
{
    /// <summary>
    /// Shared singleton that every test asserts against.
    /// </summary>
    UnlockManager unlocks = UnlockManager.instance;

    /// <summary>
    /// Reassigns the prefs path so that later reads come from what was saved rather than from
    /// values just set.
    /// </summary>
    void ReloadPrefs() => EngineHost.PrefsPath = prefsFile;

    [Fact]
    public void PurchasesAreSavedAndTheThreePartsMakeTheFullVersion()
    {
        // Starts with none of the three purchases.
        Assert.False(unlocks.GetUnlockAllContent() || unlocks.GetUnlockAllLevel() || unlocks.GetUnlockFullVersion());
        var tool = new GameObject("Tool").AddComponent<BaseTool>();
        unlocks.SaveUnlockAllContent();
        // Buying all content opens side icons but not tools; tools need the all-level purchase
        // below.
        Assert.True(unlocks.GetSideIconUnlockStatus(new GameObject("Icon").AddComponent<ToolIconButton>()));
        Assert.False(unlocks.GetToolUnlockStatus(tool));
        unlocks.SaveUnlockAllLevel();
        Assert.True(unlocks.GetToolUnlockStatus(tool));
        ReloadPrefs();
        Assert.True(unlocks.GetUnlockAllContent() && unlocks.GetUnlockAllLevel());
        // The all-level purchase raises the unlocked map level to 6, so Level5 opens.
        Assert.Equal(6, unlocks.GetUnlockMapLevel());
        Assert.True(unlocks.GetMapSceneUnlockStatus("Level5"));
        // Content and levels alone are not the full version; the third part is ad removal.
        Assert.False(unlocks.GetUnlockFullVersion());
        PlayerPrefs.SetInt(UnlockManager.no_ads, 1); // ads removed by a past purchase
        PlayerPrefs.Save();
        ReloadPrefs();
        Assert.True(PluginManager.Instance.IsAdRemovedByIAP);
        // With the no_ads flag set to 1, all three parts hold and the full version reports true.
        Assert.True(unlocks.GetUnlockFullVersion());

        PlayerPrefs.DeleteAll();
        // Clearing every pref takes the unlocks away without a reload.
        Assert.False(unlocks.GetMapSceneUnlockStatus("Level5"));
        // Buying the full version saves all three parts at once.
        unlocks.SaveUnlockFullVersion();
        ReloadPrefs();
        Assert.True(unlocks.GetUnlockAllContent() && unlocks.GetUnlockAllLevel() && PluginManager.Instance.IsAdRemovedByIAP);
        Assert.Equal(6, unlocks.GetUnlockMapLevel());
    }

    [Fact]
    public void ProgressIsSavedAndVideoUnlocksLastADay()
    {
        // Fresh prefs start at map level 1.
        Assert.Equal(1, unlocks.GetUnlockMapLevel());
        unlocks.SetMapLevel(3);
        // The lower call does not overwrite the stored 3, so saved progress only rises.
        unlocks.SetMapLevel(2);
        ReloadPrefs();
        Assert.Equal(3, unlocks.GetUnlockMapLevel());
        UnlockManager.currentLv = 3;
        // Resetting lowers both the stored level and the static current level to 1.
        unlocks.ResetMapLevel();
        Assert.Equal(1, unlocks.GetUnlockMapLevel());
        Assert.Equal(1, UnlockManager.currentLv);
        ReloadPrefs(); // the reset holds at the next launch
        // Init after a reload must not bring back the older level.
        unlocks.Init();
        Assert.Equal(1, UnlockManager.currentLv);

        // Two completions give a count of 2 after the reload.
        unlocks.SaveLvCompleteCount();
        unlocks.SaveLvCompleteCount();
        Assert.False(unlocks.GetRateused());
        unlocks.SaveRateused();
        ReloadPrefs();
        Assert.Equal(2, unlocks.GetLvCompleteCount());
        Assert.True(unlocks.GetRateused());
        unlocks.ResetLvCompleteCount();
        Assert.Equal(0, unlocks.GetLvCompleteCount());

        var icon = new GameObject("Icon").AddComponent<ToolIconButton>();
        var sprite = new GameObject("Sprite").AddComponent<SpriteTouchLock>();
        var tool = new GameObject("Tool").AddComponent<BaseTool>();
        // One id is shared, so an entry saved for the tool is also seen by the icon and the
        // sprite.
        icon.id = sprite.id = tool.id = "Level2_tool_Pen";
        bool Any() => unlocks.GetSideIconUnlockStatus(icon) || unlocks.GetSpriteUnlockStatus(sprite) || unlocks.GetToolUnlockStatus(tool);
        Assert.False(unlocks.GetIDUnlockStatus(icon.id) || Any());
        unlocks.SaveToolUnlock(tool);
        ReloadPrefs();
        Assert.True(unlocks.GetIDUnlockStatus(icon.id));
        // The entry exists, yet with their default lock type the objects stay locked; only the
        // Video type below reads it.
        Assert.False(Any());
        icon.lockType = ToolIconButton.LockType.Video;
        sprite.lockType = SpriteTouchLock.LockType.Video;
        tool.lockType = BaseTool.LockType.Video;
        Assert.True(unlocks.GetSideIconUnlockStatus(icon) && unlocks.GetSpriteUnlockStatus(sprite) && unlocks.GetToolUnlockStatus(tool));
        // Restamping the entry 25 hours in the past, in DateTime ticks, expires it, so the id and
        // every object read as locked again.
        PlayerPrefs.SetString(icon.id, DateTime.Now.AddHours(-25).Ticks.ToString());
        Assert.False(unlocks.GetIDUnlockStatus(icon.id) || Any());
    }

    /// <summary>
    /// Counts actions that got past a lock; asserts expect it to stay 0 while an object is locked.
    /// </summary>
    int acts;

    /// <summary>
    /// Builds a UI object with a child named Lock, whose active state Locked reads.
    /// </summary>
    GameObject Lockable(string name, Transform parent, float x, float y, params Type[] types)
    {
        var go = Ui(name, parent, types);
        go.transform.localPosition = new Vector3(x, y);
        Ui("Lock", go.transform);
        return go;
    }

    static bool Locked(Component c) => c.transform.Find("Lock").gameObject.activeSelf;

    /// <summary>An icon, a sprite and a tool locked by type (1 IAP, 2 Video) in a row at height y.</summary>
    Component[] Lockables(float y, int type)
    {
        var icon = Lockable("Icon", canvas, -300, y * 76.8f, typeof(Image), typeof(ToolIconButton)).GetComponent<ToolIconButton>();
        icon.lockType = (ToolIconButton.LockType)type;
        // Each listener counts an activation, so a tap blocked by the lock leaves acts unchanged.
        icon.onClickEvent.AddListener(() => acts++);
        var sprite = Lockable("Sprite", null, 0, y, typeof(BoxCollider2D), typeof(SpriteTouch), typeof(SpriteTouchLock)).GetComponent<SpriteTouchLock>();
        sprite.lockType = (SpriteTouchLock.LockType)type;
        sprite.GetComponent<SpriteTouch>().onClick.AddListener(() => acts++);
        var tool = Lockable("Tool", canvas, 300, y * 76.8f, typeof(Image), typeof(UGUIDrag), typeof(BaseTool)).GetComponent<BaseTool>();
        tool.lockType = (BaseTool.LockType)type;
        return new Component[] { icon, sprite, tool };
    }

    /// <summary>Taps the icon or sprite; drags the tool (it acts when it moves).</summary>
    void Use(Component c)
    {
        Vector2 at = Screen(c.transform);
        if (!(c is BaseTool))
        {
            EngineHost.Click(at);
            return;
        }
        // Drags 100 units up in 10 steps; the tool counts as used only if it actually moved.
        EngineHost.Drag(at, at + new Vector2(0, 100), 10, false);
        if (Screen(c.transform) != at) acts++;
        EngineHost.PointerUp();
        EngineHost.Run(0.5f);
    }

    [Fact]
    public void LockedIconSpriteAndToolOfferTheStoreOrAVideoThatOpensThemOnceWatched()
    {
        // The row at height 2 is IAP-locked and the row at -2 is video-locked. Only the video row
        // gets ids, which become the PlayerPrefs keys of its unlocks.
        Component[] iap = Lockables(2, 1), video = Lockables(-2, 2);
        string[] ids = { "Level2_icon", "Level2_sprite", "Level2_tool_Pen" };
        ((ToolIconButton)video[0]).id = ids[0];
        ((SpriteTouchLock)video[1]).id = ids[1];
        ((BaseTool)video[2]).id = ids[2];
        EngineHost.Step();
        // The icon opens the content store, while the sprite and the tool open the level store.
        var shops = new[] { IapPopUp.IapShopType.Full_Decora, IapPopUp.IapShopType.Full_Level, IapPopUp.IapShopType.Full_Level };
        for (int i = 0; i < 3; i++)
        {
            Assert.True(Locked(iap[i]) && Locked(video[i]));
            Use(iap[i]);
            Assert.Equal(shops[i], IapPopUp.Instance.shopType);
            // A buy without a paid answer leaves the object locked.
            IapPopUp.Instance.OnClickBuy();
            EngineHost.Run(0.5f);
            Assert.True(Locked(iap[i]));
            IapPopUp.Instance.Close();
            EngineHost.Run(0.5f);
            Assert.Null(IapPopUp.Instance);

            Use(video[i]);
            // An unfinished video grants nothing, so a second tap is needed to start another.
            AdsManager.Instance.FinishPendingVideo(false);
            Use(video[i]);
            Assert.True(Locked(video[i]));
            Assert.False(PlayerPrefs.HasKey(ids[i]));
            // Finishing the pending video writes the id key and drops the lock.
            AdsManager.Instance.FinishPendingVideo(true);
            Assert.True(PlayerPrefs.HasKey(ids[i]));
            Assert.False(Locked(video[i]));
            Assert.Equal(0, acts);
            Use(video[i]);
            // Asserts the single use, then returns acts to 0 for the next column.
            Assert.Equal(1, acts--);
        }
        Assert.Null(IapPopUp.Instance);
        NoExceptions();
    }

    [Fact]
    public void ALockedLevelAndItsContentOpenOnlyOnAPaidPurchase()
    {
        var page = PopupTests.Level4Scene();
        var icon = Lockable("Icon", Ui("Icons", canvas, typeof(UnlockToolIconList)).transform, -300, 200, typeof(Image), typeof(ToolIconButton)).GetComponent<ToolIconButton>();
        icon.lockType = ToolIconButton.LockType.IAP;
        icon.onClickEvent.AddListener(() => acts++);
        var sprite = Lockable("Sprite", Obj("Sprites", null, typeof(UnlockSpriteLockList)).transform, 3, -2, typeof(BoxCollider2D), typeof(SpriteTouch), typeof(SpriteTouchLock));
        sprite.GetComponent<SpriteTouchLock>().lockType = SpriteTouchLock.LockType.IAP;
        sprite.GetComponent<SpriteTouch>().onClick.AddListener(() => acts++);
        Transform ui = page.uiController.transform;
        Component barIcon = ui.Find("Bottom_Anchor/SecondIcons/DecoraIcons/Icon"), tool = ui.Find("Bottom_Anchor/BottomPlates/Plate/Tool");

        // After three steps the scene has opened the level store by itself.
        EngineHost.Step(3);
        IapPopUp levelStore = IapPopUp.Instance;
        Assert.Equal(IapPopUp.IapShopType.Full_Level, levelStore.shopType);
        levelStore.OnClickBuy();
        EngineHost.Run(0.5f);
        // The unpaid buy sends one all_level request, yet the store stays open and the level stays
        // shut.
        Assert.Equal(new[] { UnlockManager.all_level }, AppStore.Requests);
        Assert.Equal(levelStore, IapPopUp.Instance);
        Assert.False(unlocks.GetUnlockAllLevel() || page.gameViewController.gameObject.activeSelf);
        Assert.True(Locked(tool) && Locked(sprite.transform));

        // Tapping the IAP icon opens the content store; levelStore still refers to the first
        // popup.
        EngineHost.Click(Screen(icon.transform));
        Assert.Equal(IapPopUp.IapShopType.Full_Decora, IapPopUp.Instance.shopType);
        AppStore.AnswerPaid = true;
        IapPopUp.Instance.OnClickBuy();
        Assert.True(unlocks.GetUnlockAllContent());
        Assert.False(Locked(barIcon) || Locked(icon));
        // The content purchase unlocks both icons at once, while the level-gated tool and sprite
        // stay locked.
        Assert.True(Locked(tool) && Locked(sprite.transform));
        EngineHost.Run(0.5f);
        Assert.Null(IapPopUp.Instance);
        Assert.Equal(0, acts);
        EngineHost.Click(Screen(icon.transform));
        Assert.Equal(1, acts);

        // With AnswerPaid still true, buying again from the first store unlocks levels and frees
        // the tool and the sprite.
        levelStore.OnClickBuy();
        Assert.True(unlocks.GetUnlockAllLevel());
        Assert.False(Locked(tool) || Locked(sprite.transform));
        // A destroyed Unity object compares equal to null, so this waits up to one second for the
        // game view to load and the store to go.
        Assert.True(EngineHost.RunUntil(() => page.gameViewController.isLoaded && levelStore == null, 1));
        EngineHost.Click(Screen(sprite.transform));
        Assert.Equal(2, acts);
        NoExceptions();
    }
}
