using DG.Tweening;
using UnityEngine;

/// <summary>
/// The bottom bar that holds one icon group. Its "CloseBtn" child pops in when the bar is shown,
/// shrinks away when it hides (BaseGameUIController then turns it off), and bounces when an icon
/// is picked, to point at closing the bar.
/// </summary>
public class SecondScrollView : MonoBehaviour
{
    private Transform CloseBtn
    {
        get { return transform.Find("CloseBtn"); }
    }

    public void Show(float delay)
    {
        Transform btn = CloseBtn;
        btn.DOKill();
        btn.gameObject.SetActive(true);
        btn.localScale = Vector3.zero;
        btn.DOScale(Vector3.one, 0.3f).SetDelay(delay).SetEase(Ease.OutBack);
    }

    public void Hide()
    {
        Transform btn = CloseBtn;
        btn.DOKill();
        btn.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack);
    }

    public void CloseBtnAnimation()
    {
        Transform btn = CloseBtn;
        btn.DOKill();
        btn.localScale = Vector3.one;
        btn.DOScale(Vector3.one * 1.2f, 0.15f).SetLoops(2, LoopType.Yoyo);
    }
}
