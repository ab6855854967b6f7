using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// An on-screen joystick. While it is held, OnJoystickMovement gets the direction from its centre
/// to the finger every frame, 1 long at its rim and shorter inside; released or turned off, it
/// raises OnEndJoystickMovement.
/// </summary>
public class JoystickController : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    public event Action<JoystickController, Vector2> OnJoystickMovement;
    public event Action<JoystickController> OnEndJoystickMovement;

    private bool _isHeld;
    private Vector2 _direction;

    public void OnPointerDown(PointerEventData eventData)
    {
        _isHeld = true;
        SetDirection(eventData.position);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (_isHeld)
        {
            SetDirection(eventData.position);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Release();
    }

    void Update()
    {
        if (_isHeld && OnJoystickMovement != null)
        {
            OnJoystickMovement(this, _direction);
        }
    }

    void OnDisable()
    {
        Release();
    }

    void SetDirection(Vector2 screenPos)
    {
        // The rim is half the joystick's width away from its centre.
        RectTransform rt = (RectTransform)transform;
        float radius = rt.sizeDelta.x * rt.lossyScale.x / 2;
        Vector2 offset = (Vector2)Camera.main.ScreenToWorldPoint(screenPos) - (Vector2)transform.position;
        _direction = Vector2.ClampMagnitude(offset / radius, 1);
    }

    void Release()
    {
        if (!_isHeld)
        {
            return;
        }
        _isHeld = false;
        _direction = Vector2.zero;
        if (OnEndJoystickMovement != null)
        {
            OnEndJoystickMovement(this);
        }
    }
}
