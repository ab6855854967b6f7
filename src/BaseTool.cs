using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A tool on the level's bottom plates, dragged by its UGUIDrag. A locked tool (per
/// UnlockManager.GetToolUnlockStatus) does not drag; pressing it offers the unlock instead: a
/// rewarded video for LockType.Video, the IAP popup otherwise.
/// </summary>
public class BaseTool : MonoBehaviour, IPointerDownHandler
{
    public enum LockType
    {
        Free,
        IAP,
        Video,
    }

    public LockType lockType = LockType.Free;
    /// <summary>
    /// Key of a video unlock; BaseGameUIController names Video tools "LevelN_tool_" + name.
    /// </summary>
    public string id;
    public IapPopUp.IapShopType iapShopType = IapPopUp.IapShopType.Full_Level;

    private UGUIDrag _drager;
    private bool _dragEnable = true;
    private bool _unlocked;

    public UGUIDrag drager
    {
        get
        {
            if (_drager == null)
            {
                _drager = GetComponent<UGUIDrag>();
            }
            return _drager;
        }
    }

    protected virtual void Start()
    {
        ShowLock(IsLocked());
    }

    /// <summary>
    /// Turns dragging on or off. A press checks the lock again, so a locked tool stays put either
    /// way.
    /// </summary>
    public void SetDragEnable(bool enable)
    {
        _dragEnable = enable;
        drager.canDrag = enable;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Every drag starts with a press, so the lock is read here rather than once at Start, when
        // the id of a Video tool may not be set yet.
        bool locked = IsLocked();
        drager.canDrag = _dragEnable && !locked;
        ShowLock(locked);
        if (!locked)
        {
            return;
        }
        IapPopUp.OfferUnlock(lockType == LockType.Video, iapShopType, () =>
        {
            UnlockManager.instance.SaveToolUnlock(this);
            Unlock();
        });
    }

    /// <summary>
    /// Removes the lock once it is bought or watched; the next press drags the tool.
    /// </summary>
    public void Unlock()
    {
        _unlocked = true;
        ShowLock(false);
    }

    bool IsLocked()
    {
        return lockType != LockType.Free && !_unlocked && !UnlockManager.instance.GetToolUnlockStatus(this);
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
