using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Base of the dialogue stories. The lines come from the CSV the scene gives (csvData), read on
/// Start into _datas with each line's speaker side in _direction. StartDialogue plays the next
/// line; the BottomText's next button moves the story on (Skip), and SkipAll ends it: OnStoryFinish,
/// then OnStoryEnd.
/// </summary>
public abstract class LevelStoryBase : MonoBehaviour
{
    public TextAsset csvData;
    public BottomText bottomText;

    /// <summary>
    /// Head icons of the speakers; each sprite is named after the role that uses it.
    /// </summary>
    public Sprite[] headIcons = new Sprite[0];

    protected Dictionary<string, Sprite> headIconSprites = new Dictionary<string, Sprite>();
    protected List<SoundTimeLinePlayer.TimeLineData> _datas = new List<SoundTimeLinePlayer.TimeLineData>();
    protected List<SoundTimeLinePlayer.SoundDir> _direction = new List<SoundTimeLinePlayer.SoundDir>();

    /// <summary>
    /// Number of lines read, kept while _datas is used up.
    /// </summary>
    protected int _totalDialogueCount;

    public event Action OnStoryEnd;

    protected virtual void Start()
    {
        foreach (Sprite sprite in headIcons)
        {
            headIconSprites[sprite.name] = sprite;
        }
        ReadData();
    }

    /// <summary>
    /// The direction column names the speaker's side ("left"/"right", or 0/1).
    /// </summary>
    protected virtual void ReadData()
    {
        _datas = SoundTimeLinePlayer.Instance.ReadVoiceData(csvData.text).ToList();
        _direction = _datas.Select(data =>
            (SoundTimeLinePlayer.SoundDir)Enum.Parse(typeof(SoundTimeLinePlayer.SoundDir), data.direction, true)).ToList();
        _totalDialogueCount = _datas.Count;
    }

    /// <summary>
    /// Shows the text bar and hands its next button to Skip; the story plays its first line.
    /// </summary>
    public virtual void StartStory()
    {
        bottomText.gameObject.SetActive(true);
        bottomText.OnNext += Skip;
    }

    /// <summary>
    /// Plays the next line.
    /// </summary>
    public virtual void Skip()
    {
        StartCoroutine(StartDialogue());
    }

    public virtual void SkipAll()
    {
        OnStoryFinish();
    }

    protected virtual void OnStoryFinish()
    {
        bottomText.OnNext -= Skip;
        bottomText.HideText();
        if (OnStoryEnd != null)
        {
            OnStoryEnd();
        }
    }

    protected abstract IEnumerator StartDialogue();

    protected IEnumerator DelayCall(float delay, Action callBack)
    {
        yield return new WaitForSeconds(delay);
        callBack();
    }
}
