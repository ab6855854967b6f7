using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The subtitle bar of a story: the speaker's head, the line's text and a next button. The head
/// sits on the speaker's side of the bar.
/// </summary>
public class BottomText : MonoBehaviour
{
    public Image headIcon;
    public Text txtContent;
    public Button btnNext;

    /// <summary>
    /// Raised once each time the shown next button is tapped.
    /// </summary>
    public event Action OnNext;

    private void Awake()
    {
        btnNext.onClick.AddListener(OnClickNext);
        btnNext.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the bar with the text, the head on the right for a right-hand speaker and on the left
    /// otherwise; the next button waits for ShowNext.
    /// </summary>
    public void ShowText(string text, bool rightSide)
    {
        gameObject.SetActive(true);
        btnNext.gameObject.SetActive(false);
        txtContent.text = text;
        Vector2 pos = headIcon.rectTransform.anchoredPosition;
        pos.x = rightSide ? Mathf.Abs(pos.x) : -Mathf.Abs(pos.x);
        headIcon.rectTransform.anchoredPosition = pos;
    }

    public void ShowNext()
    {
        btnNext.gameObject.SetActive(true);
    }

    /// <summary>
    /// Called by the next button. The button hides at once, so a second tap does nothing until the
    /// next ShowNext.
    /// </summary>
    public void OnClickNext()
    {
        if (!btnNext.gameObject.activeSelf)
        {
            return;
        }
        btnNext.gameObject.SetActive(false);
        if (OnNext != null)
        {
            OnNext();
        }
    }

    public void HideText()
    {
        gameObject.SetActive(false);
    }
}
