using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A UI tool dragged onto targets in the scene. Each frame while it is dragged and its trigger
/// point (drager.triggerPos) is over one of its target colliders, it sets currentCollider and
/// raises onHoverCollisionsEvt; BaseGameUIController turns that into "OnTool<n><name>Hover" on the
/// level's view.
/// </summary>
public class CollisionTriggerTool : BaseTool
{
    /// <summary>
    /// The targets; a collider that is disabled or on an inactive object is not hovered.
    /// </summary>
    public Collider2D[] colliders = new Collider2D[0];
    /// <summary>
    /// Arrows on the targets, shown while the tool is dragged.
    /// </summary>
    public Transform[] draggingTips = new Transform[0];
    /// <summary>
    /// Voice played when a drag starts; none when empty.
    /// </summary>
    public string startDragVoice;
    /// <summary>
    /// Sound of the tool in use, played when a drag starts and stopped by StopSounds.
    /// </summary>
    public string dragingSoundPath;

    public UnityEvent onHoverCollisionsEvt = new UnityEvent();

    [HideInInspector]
    public Collider2D currentCollider;
    /// <summary>
    /// Targets not yet removed by RemoveCurrentCollider.
    /// </summary>
    [HideInInspector]
    public int targetColliderCount;

    private bool _wasDragging;

    protected override void Start()
    {
        base.Start();
        targetColliderCount = colliders.Length;
    }

    void Update()
    {
        bool dragging = drager.isDragging && drager.canDrag;
        if (dragging != _wasDragging)
        {
            _wasDragging = dragging;
            if (dragging)
            {
                OnStartDrag();
            }
            else
            {
                OnStopDrag();
            }
        }
        if (!dragging)
        {
            return;
        }

        foreach (Collider2D hit in Physics2D.OverlapPointAll(drager.triggerPos.position))
        {
            if (hit.enabled && hit.gameObject.activeInHierarchy && Array.IndexOf(colliders, hit) >= 0)
            {
                currentCollider = hit;
                onHoverCollisionsEvt.Invoke();
                return;
            }
        }
    }

    void OnStartDrag()
    {
        foreach (Transform tip in draggingTips)
        {
            tip.gameObject.SetActive(true);
        }
        if (!string.IsNullOrEmpty(startDragVoice))
        {
            AudioManager.Instance.PlaySoundEffect(startDragVoice);
        }
        if (!string.IsNullOrEmpty(dragingSoundPath))
        {
            AudioManager.Instance.PlaySoundEffect(dragingSoundPath);
        }
    }

    void OnStopDrag()
    {
        foreach (Transform tip in draggingTips)
        {
            tip.gameObject.SetActive(false);
        }
        StopSounds();
    }

    /// <summary>
    /// Hides the current target: its collider is turned off (and destroyed unless told not to)
    /// and its arrow hidden for good. Then callback runs.
    /// </summary>
    public void RemoveCurrentCollider(Action callback, bool destroyCollider = true)
    {
        Collider2D target = currentCollider;
        Transform arrow = target.transform.Find("Arrow");
        if (arrow != null)
        {
            arrow.gameObject.SetActive(false);
            draggingTips = draggingTips.Where(tip => tip != arrow).ToArray();
        }
        target.enabled = false;
        if (destroyCollider)
        {
            Destroy(target);
        }
        targetColliderCount--;
        callback();
    }

    public void StopSounds()
    {
        if (!string.IsNullOrEmpty(dragingSoundPath))
        {
            AudioManager.Instance.StopSoundEffect(dragingSoundPath);
        }
    }
}
