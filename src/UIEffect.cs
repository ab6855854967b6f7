using DG.Tweening;
using UnityEngine;

/// <summary>
/// Appear effect for a UI button: hidden at zero scale until show() pops it in to the scale it was given,
/// disAppear() shrinks it back to zero.
/// </summary>
public class UIEffect : Effect
{
    private Transform _target;
    private Vector3 _showScale;

    private void Awake()
    {
        _target = effectTarget != null ? effectTarget : transform;
        _showScale = _target.localScale;
        _target.localScale = Vector3.zero;
    }

    public override void show()
    {
        _target.DOKill();
        _target.localScale = Vector3.zero;
        _target.DOScale(_showScale, 0.4f).SetEase(Ease.OutBack).OnComplete(showEnd);
    }

    public override void disAppear()
    {
        _target.DOKill();
        _target.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack).OnComplete(disAppearEnd);
    }
}
