using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Drags a UI object with the pointer. BackPosition tweens it back to where it sat when it
/// started and raises OnTweenOverAction when it arrives; a release does the same.
/// </summary>
public class UGUIDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public bool canDrag = true;
    /// <summary>
    /// The point that must reach a target, e.g. the tip of the tool. Defaults to this object.
    /// </summary>
    public Transform triggerPos;

    /// <summary>
    /// Raised each time the return tween ends. Handlers stay subscribed, so one added per use runs
    /// again after every later return.
    /// </summary>
    public event Action<UGUIDrag> OnTweenOverAction;

    public bool isDragging { get; private set; }

    private Vector3 _homeLocalPos;
    private Vector3 _grabOffset;
    private Tween _backTween;

    void Awake()
    {
        if (triggerPos == null)
        {
            triggerPos = transform;
        }
    }

    void Start()
    {
        // Kept in local space, so the place stays right while the plate holding the tool slides.
        _homeLocalPos = transform.localPosition;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // A tool on its way back is not picked up until it has arrived.
        if (!canDrag || _backTween != null)
        {
            return;
        }
        isDragging = true;
        // Taken from where the press was, so the point grabbed stays under the pointer.
        _grabOffset = transform.position - Camera.main.ScreenToWorldPoint(eventData.pressPosition);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!isDragging || !canDrag)
        {
            return;
        }
        Vector3 pos = Camera.main.ScreenToWorldPoint(eventData.position) + _grabOffset;
        pos.z = transform.position.z;
        transform.position = pos;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!isDragging)
        {
            return;
        }
        isDragging = false;
        // With dragging turned off the tool is busy at its target, and the level sends it back.
        if (canDrag)
        {
            BackPosition();
        }
    }

    /// <summary>
    /// Ends the drag and tweens the object home. A second call restarts the tween, so
    /// OnTweenOverAction is raised once, when the last one ends.
    /// </summary>
    public void BackPosition()
    {
        isDragging = false;
        if (_backTween != null)
        {
            _backTween.Kill();
        }
        _backTween = transform.DOLocalMove(_homeLocalPos, 0.3f).SetEase(Ease.OutQuad).OnComplete(() =>
        {
            _backTween = null;
            if (OnTweenOverAction != null)
            {
                OnTweenOverAction(this);
            }
        });
    }
}
