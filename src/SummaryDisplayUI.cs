/*
 * Plays an intro animation and then a narrated sequence in which each string in displayStrings is
 * typed out while its own sound clip plays, and a strip of images slides one step per line. Awake
 * finds the children by fixed paths, hides them, and wires the skip button to Skip. Show starts
 * StartDisplay, which fades in the front background, slides and scales in the main one, starts
 * StartText and then pops in the skip button. StartText steps soundIndex through the strings and
 * raises OnFinished at the end. Skip stops both coroutines and the audio, raises OnSkiped and
 * clears both events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class SummaryDisplayUI : MonoBehaviour
{
    [HideInInspector]
    public Transform _maskImage;
    [HideInInspector]
    public Image _BGImage;
    [HideInInspector]
    public Image _nextBgImage;
    [HideInInspector]
    public Image _textBgImage;
    [HideInInspector]
    public Text _nextText;
    [HideInInspector]
    public Image _btnSkip;
    [HideInInspector]
    public RectTransform _displayParent;

    public string startSoundPath;
    public string soundPath;
    public string typeSoundPath;
    public List<string> displayStrings = new List<string>();
    public event Action OnFinished;
    public event Action OnSkiped;

    /// <summary>
    /// Kept across runs of StartText, so a later run through ShowText continues from the next line
    /// instead of starting over.
    /// </summary>
    private int soundIndex = 0;
    private string _currentSoundName;

    private void Awake()
    {
        _maskImage = transform.Find("Mask");
        _BGImage = transform.Find("BG").GetComponent<Image>();
        _nextBgImage = transform.Find("FrontBG").GetComponent<Image>();
        _nextText = _BGImage.GetComponentInChildren<Text>();
        _btnSkip = transform.Find("SkipNextBtn").GetComponent<Image>();
        _textBgImage = transform.Find("BG/TextBG").GetComponent<Image>();
        // A zero-length tween snaps the text background to zero size so that StartDisplay can grow
        // it to 598x191.
        _textBgImage.rectTransform.DOSizeDelta(Vector2.zero, 0);
        _displayParent = transform.Find("BG/DisplayMask/Display").GetComponent<RectTransform>();

        _nextBgImage.color = Color.clear;
        _BGImage.color = Color.clear;
        // Starts at double scale and 137 units low, so that StartDisplay can shrink it to 1 and
        // slide it up to 0.
        _BGImage.transform.localScale = Vector3.one * 2;
        _BGImage.rectTransform.DOAnchorPosY(-137, 0);
        _btnSkip.rectTransform.localScale = Vector3.zero;
        UITouchScale touchScale = _btnSkip.GetComponent<UITouchScale>();
        // Clears any existing click listeners so that the button only calls Skip.
        touchScale.onTouchClick.RemoveAllListeners();
        touchScale.onTouchClick.AddListener(() =>
        {
            Skip();
        });
    }

    public void Show()
    {
        // Started by name so that Skip can stop it with the string form of StopCoroutine.
        StartCoroutine("StartDisplay");
    }

    IEnumerator StartDisplay()
    {
        yield return new WaitForSeconds(0.5f);
        AudioManager.Instance.PlaySoundEffect(startSoundPath,1);
        yield return _nextBgImage.DOColor(Color.white, 0.5f).WaitForCompletion();
        yield return new WaitForSeconds(0.5f);
        _BGImage.rectTransform.DOAnchorPosY(0, 0.8f);
        _BGImage.DOColor(Color.white, 0.5f);
        _textBgImage.rectTransform.DOSizeDelta(new Vector2(598, 191), 1.2f);
        yield return _BGImage.rectTransform.DOScale(Vector3.one, 1.2f).WaitForCompletion();
        // StartText runs as its own coroutine, so the skip button appears 0.5s later while the
        // first line is already playing.
        StartCoroutine("StartText");
        yield return new WaitForSeconds(0.5f);
        _btnSkip.rectTransform.DOScale(Vector3.one, 1).SetEase(Ease.OutBack);
    }

    public void Skip()
    {
        StopCoroutine("StartDisplay");
        StopCoroutine("StartText");

        AudioManager.Instance.StopMusicByPath(typeSoundPath);
        AudioManager.Instance.StopSoundEffect(_currentSoundName);
        if (OnSkiped != null)
        {
            OnSkiped();
        }
        // With both events cleared, any later StartText, for example one started by ShowText,
        // leaves its loop at the OnFinished check and raises nothing.
        OnFinished = null;
        OnSkiped = null;
    }

    /// <summary>
    /// Skips the intro: it fades out the front background and starts the lines from the current
    /// soundIndex.
    /// </summary>
    public void ShowText()
    {
        _nextBgImage.DOFade(0, 0.5f);
        StartCoroutine("StartText");
    }

    void ShowNextDisplayImage()
    {
        // SetRelative moves the strip left by its first child's width from where it is now, so
        // each line advances it by one child-width.
        _displayParent.DOAnchorPosX(-_displayParent.GetChild(0).GetComponent<RectTransform>().sizeDelta.x, 0.5f).SetRelative();
    }

    IEnumerator StartText()
    {
        yield return new WaitForSeconds(0.5f);
        while (soundIndex < displayStrings.Count)
        {
            _currentSoundName = soundPath + (soundIndex + 1);
            // Without an OnFinished subscriber the loop stops before playing a clip, and the end
            // callback is not called either.
            if (OnFinished == null)
                break;
            ShowNextDisplayImage();
            float clipLength = AudioHelper.Instance.PlaySoundEffect(_currentSoundName, 1);
            // On the first line only, it shows the background and starts the typing sound, which
            // stops after the loop or in Skip.
            if (soundIndex == 0)
            {
                _BGImage.gameObject.SetActive(true);
                AudioManager.Instance.PlayMusic(typeSoundPath, 1);
            }
            if (soundIndex >= 0)
            {
                _nextText.text = string.Empty;
                // Typing ends 0.2s before the clip ends: with clipLength = 3 the text takes 2.8s
                // and the next line starts after 3.8s.
                _nextText.DOText(displayStrings[soundIndex], clipLength - 0.2f).SetEase(Ease.Linear);
            }
            soundIndex++;
            yield return new WaitForSeconds(clipLength + 0.8f);
        }
        AudioManager.Instance.StopMusicByPath(typeSoundPath);
        if (OnFinished != null)
        {
            OnFinished();
        }
    }

    IEnumerator DelayCall(float delay, Action callback)
    {
        yield return new WaitForSeconds(delay);
        callback();
    }
}
