/*
 * Gates a child UITouchScale: Start turns its touch and raycast off, SetTouchEnable switches both
 * together, and touch-downs reach OnTouchDown only while it is enabled.
 */
using UnityEngine;

public class TouchTool : MonoBehaviour
{
    UITouchScale _touchScale;

    public UnityEngine.Events.UnityEvent OnTouchDown;

    // Start is called before the first frame update
    void Start()
    {
        _touchScale = GetComponentInChildren<UITouchScale>();
        _touchScale.onTouchDown.AddListener(TouchDown);
        _touchScale.GetComponent<UnityEngine.UI.Image>().raycastTarget = false;

        //关闭点击功能
        _touchScale.enabled = false;
    }

    void TouchDown()
    {
        if (!_touchScale.enabled)
            return;

        OnTouchDown.Invoke();
    }

    /// <summary>
    /// 设置是否启用工具点击交互
    /// </summary>
    /// <param name="enable"></param>
    public void SetTouchEnable(bool enable)
    {
        // Relies on the _touchScale that Start assigns, so it must not be called before Start
        // runs.
        _touchScale.enabled = enable;
        _touchScale.GetComponent<UnityEngine.UI.Image>().raycastTarget = enable;
    }
}
