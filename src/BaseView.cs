using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Base of the pages and level views: it holds the preload. StartPreLoad loads the view's content
/// and ends in PreLoadComplete, which marks the view loaded and raises OnPreloaded.
/// </summary>
public abstract class BaseView : MonoBehaviour
{
    public event Action OnPreloaded;

    /// <summary>
    /// True once the preload has completed; popups opened over the view wait for it.
    /// </summary>
    public bool isLoaded { get; private set; }

    /// <summary>
    /// The view's content is in the scene already, so the preload completes on the next frame.
    /// </summary>
    public void StartPreLoad()
    {
        StartCoroutine(PreLoad());
    }

    IEnumerator PreLoad()
    {
        yield return null;
        PreLoadComplete();
    }

    protected virtual void PreLoadComplete()
    {
        isLoaded = true;
        if (OnPreloaded != null)
        {
            OnPreloaded();
        }
    }

    /// <summary>
    /// A destroyed view calls no one back.
    /// </summary>
    protected virtual void OnDestroy()
    {
        OnPreloaded = null;
    }

    protected IEnumerator DelayCallBack(float delay, Action callBack)
    {
        yield return new WaitForSeconds(delay);
        callBack();
    }
}
