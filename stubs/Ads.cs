// Stands in for the ad service (interstitials and rewarded videos). Shows nothing: it records what was
// asked; a rewarded video finishes only when a test calls FinishPendingVideo.
using System;
using System.Collections.Generic;

public enum AdType { Interstitial, RewardedVideo }

public class AdsManager
{
    static AdsManager instance;
    public static AdsManager Instance => instance ?? (instance = new AdsManager());

    /// <summary>Every ad asked for, in order.</summary>
    public readonly List<AdType> Requests = new List<AdType>();

    Action<bool> pendingVideo;

    public void ShowAds(AdType type) => ShowAds(type, null);

    /// <summary>
    /// A rewarded video waits for FinishPendingVideo (a newer one replaces the one waiting); any other ad is
    /// not shown, and onFinished hears false at once.
    /// </summary>
    public void ShowAds(AdType type, Action<bool> onFinished)
    {
        Requests.Add(type);
        if (type == AdType.RewardedVideo) pendingVideo = onFinished;
        else onFinished?.Invoke(false);
    }

    /// <summary>Tests only: ends the waiting rewarded video, watched to the end or not.</summary>
    public void FinishPendingVideo(bool watched)
    {
        Action<bool> done = pendingVideo;
        pendingVideo = null;
        done?.Invoke(watched);
    }

    /// <summary>Forgets the instance (requests and the waiting video).</summary>
    public static void Reset() => instance = null;
}
