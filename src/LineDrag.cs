/*
 * Lets the player drag this object along one axis toward finishTransform, shifting the parent
 * SpriteMask by the same step so the mask follows the drag. OnDown and OnUp gate OnMove.
 * OnFirstDrag fires on the first move while the object is held, and OnFinished fires once the
 * object is within 0.3 of the target.
 */
using DG.Tweening;
using System;
using UnityEngine;

public class LineDrag : MonoBehaviour
{
    public Transform finishTransform;

    private SpriteMask maskDisplay;

    private float _distance;
    private bool _isDown;
    private Vector3 _touchPrevPos;
    private bool _isFinished;
    private bool _horizontalDrag = true, _isFirstDrag = true;
    public event Action OnFirstDrag;
    public event Action OnFinished;
    // Use this for initialization
    void Start()
    {
        maskDisplay = GetComponentInParent<SpriteMask>();
        _distance = Vector2.Distance(transform.localPosition,finishTransform.localPosition);
        // The axis is vertical when the start and finish x values differ by under 0.1; otherwise
        // it is horizontal.
        if (Math.Abs(transform.localPosition.x - finishTransform.localPosition.x) < 0.1f)
            _horizontalDrag = false;
    }

    public void OnDown()
    {
        _isDown = true;
        _touchPrevPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
    }
    public void OnUp()
    {
        _isDown = false;
    }

    public void OnMove()
    {
        if (!_isDown)
            return;
        if (_isFinished)
            return;
        // Fires on the first OnMove while held, even if that move is rejected below.
        if (_isFirstDrag && OnFirstDrag != null)
            OnFirstDrag();
        _isFirstDrag = false;
        Vector3 nowTouchTipPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        Vector3 direction = nowTouchTipPos - _touchPrevPos;
        Vector3 finalLocalPos = transform.localPosition + direction;
        finalLocalPos.z = transform.localPosition.z;
        if (_horizontalDrag)
            finalLocalPos.y = transform.localPosition.y;
        else
            finalLocalPos.x = transform.localPosition.x;
        _touchPrevPos = nowTouchTipPos;

        float distance = Vector2.Distance(finalLocalPos, finishTransform.localPosition);
        // A move is kept only if it gets strictly closer than the best distance so far, so the
        // object never moves back; for example, at 4 units away, a step to 4.2 is ignored.
        if (distance < _distance) {
            transform.localPosition = finalLocalPos;
            _distance = distance;
        }
        else
        {
            return;
        }

        if (_horizontalDrag)
            direction.y = 0;
        else
            direction.x = 0;
        Rect newMask = maskDisplay.maskSize;
        newMask.position += (Vector2)direction;
        // The mask rect is tweened to its new position over one frame's deltaTime.
        DOTween.To(() => maskDisplay.maskSize, (sz) => maskDisplay.maskSize = sz, newMask, Time.deltaTime);

        if(_distance < 0.3f)
        {
            if(OnFinished != null)
                OnFinished();
            // Set after the event so later OnMove calls return early and OnFinished fires only
            // once.
            _isFinished = true;
        }
    }
}
