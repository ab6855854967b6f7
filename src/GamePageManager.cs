using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Base of every page (home, story, levels). Awake finds the scene's UI and view controllers and
/// the level number; Start then runs Init, the preload, PreLoadComplete, and OnLoadingRemoved once
/// the Loading screen is gone. Purchases that unlock content or levels reach OnUnlockContents and
/// OnUnlockLevels.
/// </summary>
public abstract class GamePageManager : BaseView
{
    public static GamePageManager gamePageInstance;

    [HideInInspector]
    public BaseGameUIController baseGameUIController;
    [HideInInspector]
    public BaseGameViewController baseGameViewController;
    [HideInInspector]
    public int currentLevelIndex;

    /// <summary>
    /// The particle played where a step finishes.
    /// </summary>
    public ParticleSystem quanpingsmallParticle;

    /// <summary>
    /// Praise voices, one of which plays now and then as the player works.
    /// </summary>
    public string[] randomSounds = { "Sounds/Praise/good", "Sounds/Praise/great", "Sounds/Praise/wonderful" };

    private int _soundRandCount;
    private Action _onSceneUnlocked;

    /// <summary>
    /// StoryPageManager declares its own Awake, which hides this one; nothing after Awake depends on
    /// it.
    /// </summary>
    protected virtual void Awake()
    {
        gamePageInstance = this;
        // The view controller may sit on an inactive object until the level starts.
        baseGameUIController = FindObjectOfType<BaseGameUIController>(true);
        baseGameViewController = FindObjectOfType<BaseGameViewController>(true);
        currentLevelIndex = GetLevelIndex();
    }

    IEnumerator Start()
    {
        Init();
        StartPreLoad();
        while (!isLoaded)
        {
            yield return null;
        }
        while (Loading.current != null)
        {
            yield return null;
        }
        OnLoadingRemoved();
    }

    void OnEnable()
    {
        Messenger.AddListener(GameManager.EVENT_UNLOCK_CONTENT, OnUnlockContents);
        Messenger.AddListener(GameManager.EVENT_UNLOCK_LEVEL, OnUnlockLevelEvent);
    }

    void OnDisable()
    {
        Messenger.RemoveListener(GameManager.EVENT_UNLOCK_CONTENT, OnUnlockContents);
        Messenger.RemoveListener(GameManager.EVENT_UNLOCK_LEVEL, OnUnlockLevelEvent);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (gamePageInstance == this)
        {
            gamePageInstance = null;
        }
    }

    protected abstract void Init();

    /// <summary>
    /// 0 for pages that are not a level.
    /// </summary>
    protected virtual int GetLevelIndex()
    {
        return 0;
    }

    /// <summary>
    /// The page is on screen and the Loading screen gone.
    /// </summary>
    protected virtual void OnLoadingRemoved()
    {
        Debug.Log(name + ": loading removed");
    }

    /// <summary>
    /// Pages without locked content have nothing to unlock.
    /// </summary>
    protected virtual void OnUnlockContents()
    {
    }

    /// <summary>
    /// Pages without locked levels have nothing to unlock.
    /// </summary>
    protected virtual void OnUnlockLevels()
    {
    }

    void OnUnlockLevelEvent()
    {
        OnUnlockLevels();
        OnSceneUnlocked();
    }

    /// <summary>
    /// Calls onUnlocked at once when the scene is open. Otherwise it offers the unlock: the
    /// all-levels purchase, or a rewarded video that opens this scene; onUnlocked runs only after
    /// the purchase is paid or the video watched to its end.
    /// </summary>
    public void ShowSceneLock(string scene, Action onUnlocked)
    {
        if (UnlockManager.instance.GetMapSceneUnlockStatus(scene))
        {
            onUnlocked();
            return;
        }
        _onSceneUnlocked = onUnlocked;
        IapPopUp popup = IapPopUp.ShowIap(IapPopUp.IapShopType.Full_Level);
        popup.OnVideoWatched += () =>
        {
            UnlockManager.instance.SaveMapSceneUnlocked(scene);
            OnSceneUnlocked();
        };
    }

    void OnSceneUnlocked()
    {
        // Cleared before the call, so the scene opens once.
        Action onUnlocked = _onSceneUnlocked;
        _onSceneUnlocked = null;
        if (onUnlocked != null)
        {
            onUnlocked();
        }
    }

    /// <summary>
    /// Saves the level as passed (the next level open on the map and current) and goes back to
    /// the map.
    /// </summary>
    public void SetLevelComplete()
    {
        UnlockManager.instance.SetMapLevel(currentLevelIndex + 1);
        UnlockManager.currentLv = currentLevelIndex + 1;
        UnlockManager.instance.SaveCurrentlv();
        UnlockManager.instance.SaveLvCompleteCount();
        Loading.Create("MapPage", 0f);
    }

    /// <summary>
    /// Plays a praise voice on the first of every three calls.
    /// </summary>
    public void PlayRandomSound()
    {
        if (_soundRandCount++ % 3 == 0)
        {
            PlayRandomSoundImmediately();
        }
    }

    public void PlayRandomSoundImmediately()
    {
        AudioManager.Instance.PlaySoundEffect(randomSounds[Random.Range(0, randomSounds.Length)]);
    }

    public void ResetSoundRandCount()
    {
        _soundRandCount = 0;
    }
}
