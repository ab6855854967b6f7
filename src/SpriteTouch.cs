using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A tap on this object's Collider2D in the scene raises onClick, while touchEnable is on. A
/// SpriteTouchLock on the object that is still locked takes the tap instead.
/// </summary>
public class SpriteTouch : MonoBehaviour
{
    /// <summary>
    /// Layers the tap is tested against; 1 (the Default layer) unless set.
    /// </summary>
    public LayerMask layerMask = 1;
    public bool touchEnable = true;
    public UnityEvent onClick = new UnityEvent();

    void Update()
    {
        if (!touchEnable || !Input.GetMouseButtonDown(0))
        {
            return;
        }
        Collider2D[] hits = Physics2D.OverlapPointAll(Camera.main.ScreenToWorldPoint(Input.mousePosition), layerMask);
        if (Array.IndexOf(hits, GetComponent<Collider2D>()) < 0)
        {
            return;
        }
        SpriteTouchLock spriteLock = GetComponent<SpriteTouchLock>();
        if (spriteLock != null && spriteLock.IsLocked())
        {
            spriteLock.OfferUnlock();
            return;
        }
        onClick.Invoke();
    }
}
