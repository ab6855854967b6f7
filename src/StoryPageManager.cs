/*
 * Runs the story page. Once loading is removed, it shows the summary display. When that display
 * finishes or is skipped, Skip removes the story audio and loads the map page. The skip button
 * reaches the same Skip after a short delay. Instance is set in Awake so that story objects can
 * reach uiController.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class StoryPageManager : GamePageManager
{

    [Space]
    public Transform gameView;

    public Image btnSkip;
    public StoryUIController uiController;

    public static StoryPageManager Instance;
    public SummaryDisplayUI prevSmDisplay;

    #region Base Init

    private void Awake()
    {
        Instance = this;
    }

    protected override void Init()
    {
        btnSkip.transform.localScale = Vector3.zero;
    }

    protected override void PreLoadComplete()
    {
        base.PreLoadComplete();
    }

    protected override void OnLoadingRemoved()
    {
        StartCoroutine(uiController.ShowUI(3f));
        StartPrevSmDisplay();
    }

    void StartPrevSmDisplay() {
        prevSmDisplay.OnFinished += OnStoryEnd;
        prevSmDisplay.OnSkiped += OnStoryEnd;
        prevSmDisplay.gameObject.SetActive(true);
        prevSmDisplay.Show();
    }

    void OnStoryEnd() {
        Skip();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    #endregion

    #region Skip Button

    void ShowSkip()
    {
        btnSkip.gameObject.SetActive(true);
        btnSkip.DOKill();
        // Clicks are blocked while the button scales from 0 to 1 with an OutBack ease over 0.5 s,
        // and are allowed again only when the tween completes.
        btnSkip.raycastTarget = false;
        btnSkip.transform.localScale = Vector3.zero;
        btnSkip.transform.DOScale(1, 0.5f).SetEase(Ease.OutBack).OnComplete(()=> {
            btnSkip.raycastTarget = true;
        });
    }

    void HideSkipAndText()
    {
        btnSkip.DOKill();
        btnSkip.transform.localScale = Vector3.zero;
        btnSkip.gameObject.SetActive(false);
    }

    public void OnClickSkip()
    {
        // Blocking raycasts stops repeat taps from queueing more Skip calls during the 0.6 s wait.
        btnSkip.raycastTarget = false;
        // Invoke finds Skip by its name string, so renaming that method breaks this call.
        this.Invoke("Skip", 0.6f);

    }

    void Skip()
    {
        StopAllCoroutines();
        // Removes the AudioHelper object and stops the music at the summary display's
        // typeSoundPath before Loading.Create switches to MapPage.
        Destroy(AudioHelper.Instance.gameObject);
        AudioManager.Instance.StopMusicByPath(prevSmDisplay.typeSoundPath);
        Loading.Create("MapPage", 0f);
    }

    #endregion

    void OnDisable()
    {
    }



    protected IEnumerator LoadSpriteAndReplace(string url, RawImage image, System.Action<Texture2D> callBack = null)
    {
        WWW www = new WWW(ResManager.streamingAssetPath + url);
        yield return www;
        if (www.isDone)
        {
            // An error string that is null or empty counts as success; only then is the old
            // texture replaced.
            if (www.error == null || www.error.Length == 0)
            {
                // The old texture is destroyed before the new one is assigned, so repeated loads
                // into the same image do not pile up textures.
                if (image && image.texture)
                {
                    DestroyImmediate(image.texture, false);
                }
                Texture2D tex = www.textureNonReadable;
                tex.wrapMode = TextureWrapMode.Clamp;
                image.texture = tex;
                tex.name = url;
                if (callBack != null)
                    callBack(tex);
            }
            else
            {
                if (callBack != null)
                    callBack(null);
            }
        }
        // Dispose runs on both the success and the error path, after the callback.
        www.Dispose();
    }
}
