using System;
using UnityEngine;

/// <summary>
/// The store popup for one purchase (shopType). Buying asks the app store; only a paid answer
/// saves the purchase through UnlockManager, tells the game (GameManager.EVENT_UNLOCK_CONTENT /
/// EVENT_UNLOCK_LEVEL) and closes. Instance is the open popup, null when none is open.
/// </summary>
public class IapPopUp : BasePopUp
{
    public enum IapShopType
    {
        Full_Decora,
        Full_Level
    }

    public static IapPopUp Instance;

    public IapShopType shopType;

    /// <summary>
    /// Set when the popup also offers a rewarded video; raised once the video was watched to its
    /// end.
    /// </summary>
    public event Action OnVideoWatched;

    /// <summary>
    /// Opens the "IapPopUp" prefab; returns null, as AlertPopUpController.Create does, when
    /// Resources holds none.
    /// </summary>
    public static IapPopUp ShowIap(IapShopType type)
    {
        IapPopUp popup = Show<IapPopUp>("IapPopUp");
        if (popup != null)
        {
            popup.shopType = type;
            Instance = popup;
        }
        return popup;
    }

    /// <summary>
    /// What a locked icon, sprite or tool offers: a rewarded video, whose onWatched runs only once it
    /// is watched to its end, or this popup for the shop type.
    /// </summary>
    public static void OfferUnlock(bool video, IapShopType type, Action onWatched)
    {
        if (video)
        {
            AdsManager.Instance.ShowAds(AdType.RewardedVideo, watched =>
            {
                if (watched)
                {
                    onWatched();
                }
            });
        }
        else
        {
            ShowIap(type);
        }
    }

    public void OnClickBuy()
    {
        AppStore.Purchase(GetProductId(), paid =>
        {
            if (!paid)
            {
                return;
            }
            switch (shopType)
            {
                case IapShopType.Full_Decora:
                    UnlockManager.instance.SaveUnlockAllContent();
                    Messenger.DispatchEvent(GameManager.EVENT_UNLOCK_CONTENT);
                    break;
                case IapShopType.Full_Level:
                    UnlockManager.instance.SaveUnlockAllLevel();
                    Messenger.DispatchEvent(GameManager.EVENT_UNLOCK_LEVEL);
                    break;
            }
            Close();
        });
    }

    /// <summary>
    /// Asks for the rewarded video; only a video watched to its end counts.
    /// </summary>
    public void OnClickVideo()
    {
        OfferUnlock(true, shopType, () =>
        {
            if (OnVideoWatched != null)
            {
                OnVideoWatched();
            }
            Close();
        });
    }

    /// <summary>
    /// The store's product id, set at launch in UnlockManager.
    /// </summary>
    string GetProductId()
    {
        switch (shopType)
        {
            case IapShopType.Full_Decora:
                return UnlockManager.all_content;
            default:
                return UnlockManager.all_level;
        }
    }

    protected override void OnClose()
    {
        if (Instance == this)
        {
            Instance = null;
        }
        base.OnClose();
    }
}
