using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Drags a sprite in the scene by its own collider: a press on it picks it up, it follows the
/// pointer, raising OnDragAction each frame, and a release drops it and raises OnEndDragAction.
/// </summary>
public class SpriteDrag : MonoBehaviour
{
    /// <summary>
    /// Ignores presses over the UI.
    /// </summary>
    public bool dragCheckUGUI = true;
    /// <summary>
    /// Added to the object's z while it is dragged, so it shows in front; put back on release.
    /// </summary>
    public float dragOffsetZ;
    /// <summary>
    /// The object's origin goes to the pointer (plus dragOffset) rather than keeping the point
    /// where it was grabbed.
    /// </summary>
    public bool isDragOriginPoint;
    public Vector2 dragOffset;
    public SpriteRenderer spriteRender;

    public event Action<SpriteDrag> OnDragAction;
    public event Action<SpriteDrag> OnEndDragAction;

    private bool _isDragging;
    private Vector2 _grabOffset;
    private float _startZ;

    void Awake()
    {
        spriteRender = GetComponent<SpriteRenderer>();
    }

    void Update()
    {
        Vector2 pointer = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        if (!_isDragging)
        {
            if (!Input.GetMouseButtonDown(0) || (dragCheckUGUI && EventSystem.current.IsPointerOverGameObject()))
            {
                return;
            }
            // Only the front collider on this object's layer is picked, so of stacked sprites one
            // moves.
            Collider2D hit = Physics2D.OverlapPoint(pointer, 1 << gameObject.layer);
            if (hit == null || hit.gameObject != gameObject)
            {
                return;
            }
            _isDragging = true;
            _grabOffset = isDragOriginPoint ? dragOffset : (Vector2)transform.position - pointer + dragOffset;
            _startZ = transform.position.z;
        }

        if (Input.GetMouseButton(0))
        {
            transform.position = new Vector3(pointer.x + _grabOffset.x, pointer.y + _grabOffset.y, _startZ + dragOffsetZ);
            if (OnDragAction != null)
            {
                OnDragAction(this);
            }
        }
        else
        {
            _isDragging = false;
            Vector3 pos = transform.position;
            pos.z = _startZ;
            transform.position = pos;
            if (OnEndDragAction != null)
            {
                OnEndDragAction(this);
            }
        }
    }
}
