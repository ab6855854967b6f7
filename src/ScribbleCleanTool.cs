using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A tool that scrubs a RenderTexturePainter (e.g. a shaver over the hair): while it is dragged,
/// the canvas under its trigger point is erased. Once finishRatio of the canvas is clean it stops
/// dragging and raises onCleanFinished, which the scene wires to the view's ShaverFinishEvent.
/// </summary>
public class ScribbleCleanTool : BaseTool
{
    public RenderTexturePainter target;
    [Range(0.1f, 1.0f)]
    public float finishRatio = 0.8f;

    public UnityEvent<ScribbleCleanTool> onCleanFinished = new UnityEvent<ScribbleCleanTool>();

    private bool _isScrubbing;

    void Update()
    {
        if (!drager.isDragging || !drager.canDrag)
        {
            if (_isScrubbing)
            {
                _isScrubbing = false;
                target.EndDraw();
            }
            return;
        }

        _isScrubbing = true;
        target.Drawing(Camera.main.WorldToScreenPoint(drager.triggerPos.position), null, true);
        if (target.GetCleanRatio() >= finishRatio)
        {
            _isScrubbing = false;
            target.EndDraw();
            // Done: the view sends it back and marks it done.
            SetDragEnable(false);
            onCleanFinished.Invoke(this);
        }
    }
}
