/*
 * Runs the same intro and narrated typing sequence as SummaryDisplayUI, but a single text
 * background does the slide and scale and no image strip moves between lines. Show starts
 * StartDisplay, which fades in the front background, brings in the text background, starts
 * StartText and then pops in the skip button. StartText plays the clips soundPath1, soundPath2 and
 * so on while it types the matching strings, and raises OnFinished at the end. Skip stops both
 * coroutines and the audio, raises OnSkiped and clears both events. Skip stops a clip only once
 * StartText has named one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System;
using UnityEngine.UI;

public class SummaryDisplayUI2 : MonoBehaviour
{
    [HideInInspector]public Transform _maskImage;
    [HideInInspector]public Image _textBGImage;
    [HideInInspector]public Image _nextBgImage;
    [HideInInspector]public Text _nextText;
    [HideInInspector]public Image _btnSkip;
    public string startSoundPath;
    public string soundPath;
    public string typeSoundPath;
    public List<string> displayStrings = new List<string>();
    public event Action OnFinished;
    public event Action OnSkiped;
    /// <summary>
    /// Not reset between runs, so ShowText continues from the line after the last one played.
    /// </summary>
    private int soundIndex = 0;
    private string _currentSoundName;
    private void Awake()
    {
        _maskImage = transform.Find("Mask");
        _textBGImage = transform.Find("TextBG").GetComponent<Image>();
        _nextBgImage = transform.Find("FrontBG").GetComponent<Image>();
        _nextText = _textBGImage.GetComponentInChildren<Text>();
        _btnSkip = transform.Find("SkipNextBtn").GetComponent<Image>();

        _nextBgImage.color = Color.clear;
        _textBGImage.color = Color.clear;
        // Double scale and a 137-unit drop are the start state that StartDisplay tweens back to
        // scale 1 and y = 0.
        _textBGImage.transform.localScale = Vector3.one * 2;
        _textBGImage.rectTransform.DOAnchorPosY(-137, 0);
        _btnSkip.rectTransform.localScale = Vector3.zero;
        UITouchScale touchScale = _btnSkip.GetComponent<UITouchScale>();
        touchScale.onTouchClick.RemoveAllListeners();
        touchScale.onTouchClick.AddListener(() =>
        {
            Skip();
        });
    }

    public void Show()
    {
        // Started by name so that Skip can stop it with StopCoroutine(string).
        StartCoroutine("StartDisplay");
    }

    IEnumerator StartDisplay()
    {
        yield return new WaitForSeconds(0.5f);
        AudioManager.Instance.PlaySoundEffect(startSoundPath, 1);
        yield return _nextBgImage.DOColor(Color.white, 0.5f).WaitForCompletion();
        yield return new WaitForSeconds(0.5f);
        _textBGImage.rectTransform.DOAnchorPosY(0, 0.8f);
        _textBGImage.DOColor(Color.white, 0.5f);
        yield return _textBGImage.rectTransform.DOScale(Vector3.one, 1.2f).WaitForCompletion();
        // Starting it as a separate coroutine lets the skip button scale in 0.5s later while the
        // text plays.
        StartCoroutine("StartText");
        yield return new WaitForSeconds(0.5f);
        _btnSkip.rectTransform.DOScale(Vector3.one, 1).SetEase(Ease.OutBack);
    }

    public void Skip()
    {
        StopCoroutine("StartDisplay");
        StopCoroutine("StartText");

        AudioManager.Instance.StopMusicByPath(typeSoundPath);
        // _currentSoundName stays null until StartText reaches its first line, so a skip during
        // the intro stops only the typing sound.
        if (_currentSoundName != null)
        {
            AudioManager.Instance.StopSoundEffect(_currentSoundName);
        }
        if (OnSkiped != null)
        {
            OnSkiped();
        }
        // Clearing OnFinished makes any StartText started later break at its first check without
        // calling anything.
        OnFinished = null;
        OnSkiped = null;
    }

    public void ShowText()
    {
        _nextBgImage.DOFade(0, 0.5f);
        StartCoroutine("StartText");
    }

    IEnumerator StartText()
    {
        yield return new WaitForSeconds(0.5f);
        while (soundIndex < displayStrings.Count)
        {
            _currentSoundName = soundPath + (soundIndex + 1);
            // With no OnFinished subscriber, the loop ends before any clip plays and nothing is
            // raised.
            if (OnFinished == null)
                break;
            float clipLength = AudioHelper.Instance.PlaySoundEffect(_currentSoundName, 1);
            // The background is activated and the typing sound starts only for the first line, and
            // that sound runs until the loop ends or Skip.
            if (soundIndex == 0)
            {
                _textBGImage.gameObject.SetActive(true);
                AudioManager.Instance.PlayMusic(typeSoundPath, 1);
            }
            if (soundIndex >= 0)
            {
                _nextText.text = string.Empty;
                // With clipLength = 3, typing takes 2.8s and the next line begins 3.8s later.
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
