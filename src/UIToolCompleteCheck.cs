using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sits on every BaseTool and tells the level's view whether the tool's job is done. The view
/// sends "OnComplete" when it is; with useToolInOrder it turns on the next tool with
/// SetTouchEnable.
/// </summary>
public class UIToolCompleteCheck : MonoBehaviour
{
    [HideInInspector]
    public bool Complete;

    IEnumerator Start()
    {
        // Waits a frame, so BaseGameUIController.Start has listed the tools in the view.
        yield return null;
        // With tools in order, a tool is usable only once every tool listed before it is done.
        BaseGameViewController view = GamePageManager.gamePageInstance.baseGameViewController;
        if (view.useToolInOrder)
        {
            int index = view.tools.IndexOf(this);
            for (int i = 0; i < index; i++)
            {
                if (!view.tools[i].Complete)
                {
                    SetTouchEnable(false);
                    break;
                }
            }
        }
    }

    public void OnComplete()
    {
        Complete = true;
    }

    /// <summary>
    /// Turns the tool's dragging and its pointer raycast on or off.
    /// </summary>
    public void SetTouchEnable(bool enable)
    {
        GetComponent<BaseTool>().SetDragEnable(enable);
        Image image = GetComponent<Image>();
        if (image != null)
        {
            image.raycastTarget = enable;
        }
    }
}
