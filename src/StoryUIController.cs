/*
 * Holds the story page's skip button and two hand hint graphics, finds them by child path in
 * Awake, and animates them with DOTween. ShowHandTip loops a drag hint until HideHandTip or the
 * next ShowHandTip kills it. The click tip is only placed and toggled.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class StoryUIController : MonoBehaviour
{
    [HideInInspector]
    public RectTransform btnSkip;
    [HideInInspector]
    public RectTransform handTip;
    [HideInInspector]
    public RectTransform handClickTip;

    Sequence m_HandTipQue;

    public StoryUIController() { }

    public void Init() { }

    private void Awake()
    {
        // These child paths must exist under this object, or Find returns null and GetComponent
        // throws.
        handTip = transform.Find("HandUITip").GetComponent<RectTransform>();
        handClickTip = transform.Find("HandClickTip").GetComponent<RectTransform>();
        btnSkip = transform.Find("Right_Top_Anchor/btnSkip").GetComponent<RectTransform>();
    }

    public IEnumerator ShowUI(float delay)
    {
        yield return new WaitForSeconds(delay);
    }

    #region Skip

    /// <summary>
    /// 显示跳过按钮
    /// </summary>
    public void ShowSkipBtn()
    {
        // Grows the button to full size over 0.5 s after a 1 s delay, and enables clicks only once
        // it has grown.
        btnSkip.DOScale(Vector3.one, 0.5f)
            .SetEase(Ease.OutBack)
            .SetDelay(1f)
            .OnComplete(() =>
            {
                btnSkip.GetComponent<Image>().raycastTarget = true;
            });
    }

    #endregion

    public void HideHandTip() {
        m_HandTipQue.Kill();
        handTip.gameObject.SetActive(false);
    }

    public void ShowHandTip(Vector3 startPos,Vector3 endPos,float duration) {
        // Killing the previous sequence first keeps two looping tweens from moving the tip at
        // once.
        m_HandTipQue.Kill();
        handTip.gameObject.SetActive(true);
        handTip.GetComponentInChildren<Image>().color = Color.white;
        handTip.position = startPos;
        // As the last sibling, the tip draws above the other UI under the same parent.
        handTip.transform.SetAsLastSibling();
        m_HandTipQue = DOTween.Sequence();
        m_HandTipQue.Append(handTip.GetComponentInChildren<Image>().DOFade(1, 0.2f));
        m_HandTipQue.Append(handTip.DOMove(endPos, duration).SetEase(Ease.OutSine));
        m_HandTipQue.Append(handTip.GetComponentInChildren<Image>().DOFade(0, 0.2f));
        m_HandTipQue.AppendInterval(0.2f);
        // One loop lasts duration plus 0.6 s, so 1 s of movement gives a 1.6 s cycle, repeated
        // until killed.
        m_HandTipQue.SetLoops(-1, LoopType.Restart);
        m_HandTipQue.Play();
    }

    public void HideHandClickTip() {
        handClickTip.gameObject.SetActive(false);
    }

    public void ShowHandClickTip(Vector3 pos) {
        handClickTip.transform.position = pos;
        handClickTip.gameObject.SetActive(true);
    }
}
