using UnityEngine;

/// <summary>
/// The lock of a tappable sprite in the scene. While it is locked (per
/// UnlockManager.GetSpriteUnlockStatus) the SpriteTouch on the same object offers the unlock
/// instead of acting: a rewarded video for LockType.Video, the IAP popup otherwise. Its "Lock"
/// child shows while it is locked.
/// </summary>
public class SpriteTouchLock : MonoBehaviour
{
    public enum LockType
    {
        Free,
        IAP,
        Video,
    }

    public LockType lockType = LockType.Free;
    /// <summary>
    /// Key of a video unlock.
    /// </summary>
    public string id;
    public IapPopUp.IapShopType iapShopType = IapPopUp.IapShopType.Full_Level;

    private bool _unlocked;

    void Start()
    {
        ShowLock(IsLocked());
    }

    public bool IsLocked()
    {
        return lockType != LockType.Free && !_unlocked && !UnlockManager.instance.GetSpriteUnlockStatus(this);
    }

    public void OfferUnlock()
    {
        IapPopUp.OfferUnlock(lockType == LockType.Video, iapShopType, () => Unlock(true));
    }

    /// <summary>
    /// Removes the lock. save records a watched video in UnlockManager; a purchase is saved
    /// already.
    /// </summary>
    public void Unlock(bool save)
    {
        if (save)
        {
            UnlockManager.instance.SaveSpriteIconUnlock(this);
        }
        _unlocked = true;
        ShowLock(false);
    }

    void ShowLock(bool show)
    {
        Transform lockIcon = transform.Find("Lock");
        if (lockIcon != null)
        {
            lockIcon.gameObject.SetActive(show);
        }
    }
}
