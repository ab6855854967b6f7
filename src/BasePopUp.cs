using System.Collections;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Base of the popups opened over a page. Show puts the prefab from Resources on the Canvas; the
/// popup waits until checkViewLoaded (when given) is loaded, then OnStart and OnShow (it pops in,
/// from startPos when given). Close pops it out, then OnClose destroys it. While it is open the
/// page's Directors are paused, and a content purchase reaches OnUnlockContents.
/// </summary>
public abstract class BasePopUp : MonoBehaviour
{
    /// <summary>
    /// The view the popup works on; it opens once that view is loaded.
    /// </summary>
    public BaseView checkViewLoaded;

    /// <summary>
    /// Where the popup grows from, e.g. the button that opened it; null grows it in place.
    /// </summary>
    protected Transform startPos;

    /// <summary>
    /// Returns null, as AlertPopUpController.Create does, when Resources holds no such prefab.
    /// </summary>
    public static T Show<T>(string prefab, Transform startPos = null) where T : BasePopUp
    {
        T _prefab = Resources.Load<T>(prefab);
        if (_prefab)
        {
            T pop = Instantiate(_prefab);
            pop.transform.SetParent(GameObject.Find("/Canvas").transform);
            pop.transform.localScale = Vector3.one;
            pop.transform.localPosition = Vector3.zero;
            pop.startPos = startPos;
            return pop;
        }
        else
        {
            return null;
        }
    }

    private void OnEnable()
    {
        Messenger.AddListener(GameManager.EVENT_UNLOCK_CONTENT, OnUnlockContents);
    }

    private void OnDisable()
    {
        Messenger.RemoveListener(GameManager.EVENT_UNLOCK_CONTENT, OnUnlockContents);
    }

    protected virtual IEnumerator Start()
    {
        while (checkViewLoaded != null && !checkViewLoaded.isLoaded)
        {
            yield return null;
        }
        OnStart();
        OnShow();
    }

    protected virtual void OnStart()
    {
        Messenger.DispatchEvent(GameManager.EVENT_POPUP);
        Messenger.DispatchEvent(Director.EVENT_PAUSE);
    }

    /// <summary>
    /// Pops the popup in over 0.5 s.
    /// </summary>
    protected virtual void OnShow()
    {
        AudioManager.Instance.PlaySoundEffect("UI/pop_up_open");
        Vector3 pos = transform.position;
        if (startPos)
        {
            transform.position = startPos.position;
            transform.DOMove(pos, 0.5f).SetEase(Ease.OutBack);
        }
        transform.localScale = Vector3.zero;
        transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);
    }

    /// <summary>
    /// Pops the popup out over 0.3 s, then OnClose.
    /// </summary>
    public void Close()
    {
        AudioManager.Instance.PlaySoundEffect("UI/pop_up_close");
        transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack).OnComplete(() =>
        {
            OnClose();
        });
    }

    protected virtual void OnClose()
    {
        Messenger.DispatchEvent(Director.EVENT_RESUME);
        Destroy(gameObject);
    }

    /// <summary>
    /// Unlocks every icon in the popup.
    /// </summary>
    protected virtual void OnUnlockContents()
    {
        UnlockToolIcons(transform);
    }

    protected void UnlockToolIcons(Transform icons)
    {
        if (icons)
        {
            ToolIconButton[] toolIconButtons = icons.GetComponentsInChildren<ToolIconButton>(true);
            for (int i = 0; i < toolIconButtons.Length; i++)
            {
                toolIconButtons[i].Unlock(false);
            }
        }
    }

    /// <summary>
    /// Loads the image at path under the streaming assets onto sr. A missing file leaves the old
    /// sprite.
    /// </summary>
    protected IEnumerator LoadSpriteAndReplace(string path, SpriteRenderer sr)
    {
        WWW www = new WWW(ResManager.streamingAssetPath + path);
        yield return www;
        if (www.error == null || www.error.Length == 0)
        {
            Texture2D tex = www.texture;
            tex.name = path;
            sr.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        }
        www.Dispose();
    }
}
