using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Touch feedback for a UI image: a press squeezes it briefly and raises onTouchDown, a click
/// raises onTouchClick. The engine sends pointer events only while the component is enabled.
/// </summary>
public class UITouchScale : MonoBehaviour, IPointerDownHandler, IPointerClickHandler
{
    public UnityEvent onTouchDown = new UnityEvent();
    public UnityEvent onTouchClick = new UnityEvent();

    private Vector3 _scale;
    private Tween _touchTween;

    public void OnPointerDown(PointerEventData eventData)
    {
        // A press during the last squeeze keeps the scale from before it.
        if (_touchTween == null)
        {
            _scale = transform.localScale;
        }
        else
        {
            _touchTween.Kill();
        }
        _touchTween = transform.DOScale(_scale * 0.9f, 0.08f).OnComplete(() =>
        {
            _touchTween = transform.DOScale(_scale, 0.08f).OnComplete(() => { _touchTween = null; });
        });
        onTouchDown.Invoke();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        onTouchClick.Invoke();
    }
}
