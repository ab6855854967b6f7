using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// An icon in a bottom bar. A click raises onClickEvent; while the icon is locked (per
/// UnlockManager.GetSideIconUnlockStatus) it offers the unlock instead: a rewarded video for
/// LockType.Video, the IAP popup otherwise. Its "Lock" child shows while it is locked.
/// </summary>
public class ToolIconButton : MonoBehaviour, IPointerClickHandler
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
    public IapPopUp.IapShopType iapShopType = IapPopUp.IapShopType.Full_Decora;

    public UnityEvent onClickEvent = new UnityEvent();

    private bool _unlocked;

    void Start()
    {
        ShowLock(IsLocked());
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!IsLocked())
        {
            onClickEvent.Invoke();
            return;
        }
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
            UnlockManager.instance.SaveSideIconUnlock(this);
        }
        _unlocked = true;
        ShowLock(false);
    }

    bool IsLocked()
    {
        return lockType != LockType.Free && !_unlocked && !UnlockManager.instance.GetSideIconUnlockStatus(this);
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
