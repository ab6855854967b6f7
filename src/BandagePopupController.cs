/*
 * Runs a bandage decorating popup and a looping pain and treatment sound player. The popup keeps
 * one tool bar at a time inside secondContent. Only while the pencil bar is shown does Update turn
 * pointer input into strokes on bandagePaint, with stickers' colliders turned off. The other bars
 * tint the bandage material from _hsvs, swap the pattern sprite, or spawn draggable stickers into
 * stickerContainer. ClearAll brings all of these back to the starting look.
 * GameRolePainSoundPlayer exposes its last awakened instance and, once started, replays the stored
 * pain sound at random intervals.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;

public class BandagePopupController : BasePopUp
{
	#region Define Vars
	[Space]
    public Transform stickerContainer;
    public Transform bandage;
    public RectTransform secondContent;
    public RectTransform pencilIcons;
    public RectTransform patternIcons;
    public RectTransform colorIcons;
    public RectTransform stickerIcons;
    public RenderTexturePainter bandagePaint;
    public SpriteRenderer pattern;
    public RectTransform handTip;

    public Material bandageMat;

    /// <summary>
    /// Indexed by the number after the last underscore in a pen button's name, minus one, so names
    /// ending in 1 to 15 are valid.
    /// </summary>
    private Color32[] penColors =
    {
        new Color32(255,117, 3,255),
        new Color32(255,179, 3,255),
        new Color32(255,237, 3,255),
        new Color32(255,255,255,255),
        new Color32(146, 65, 0,255),
        new Color32(  0,196, 0,255),
        new Color32(  0,196,137,255),
        new Color32(  0,196,191,255),
        new Color32(  0,152,196,255),
        new Color32(  0, 96,196,255),
        new Color32(  9,  0,202,255),
        new Color32( 83,  0,202,255),
        new Color32(198, 19,216,255),
        new Color32(239,  2,103,255),
        new Color32( 72, 72, 72,255)
    };

    /// <summary>
    /// Hue, saturation and value fed to the bandage material; entry 14 is the default applied on
    /// start and after ClearAll.
    /// </summary>
    private HSV[] _hsvs = new HSV[]{
		new HSV(80, 0.9f, 1),
		new HSV(64, 0.9f, 1),
		new HSV(46, 1.27f, 1.2f),
		new HSV(22, 1.07f, 1.2f),
		new HSV(19, 1.07f, 1.26f),
		new HSV(0, 0.94f, 1.26f),
		new HSV(312, 1.07f, 1.1f),
		new HSV(275, 1.07f, 1.1f),
		new HSV(256, 1.07f, 1.1f),
		new HSV(235, 1.07f, 1.1f),
		new HSV(214, 1.07f, 1.1f),
		new HSV(193, 1.07f, 1.1f),
		new HSV(153, 1.07f, 1.1f),
		new HSV(53,  1.41f, 0.82f),
		new HSV(0, 0, 1.18f),
	};

    #endregion

    public class HSV
    {
        public float h, s, v;
        public HSV(float _h, float _s, float _v)
        {
            h = _h;
            s = _s;
            v = _v;
        }
    }

    private void Awake()
    {
        // All tool bars start hidden; ShowSecondBar activates them one at a time.
        pencilIcons.gameObject.SetActive(false);
        patternIcons.gameObject.SetActive(false);
        colorIcons.gameObject.SetActive(false);
        stickerIcons.gameObject.SetActive(false);
    }

    protected override void OnUnlockContents()
    {
        UnlockToolIcons(pencilIcons);
        UnlockToolIcons(patternIcons);
        UnlockToolIcons(colorIcons);
        UnlockToolIcons(stickerIcons);
    }

    protected override IEnumerator Start()
    {
        // Set before base.Start runs, and the base coroutine is returned so the caller still
        // drives it.
        checkViewLoaded = Level1.LevelPageManager.Instance.gameViewController;
        ChangeBgColor(14);
        return base.Start();
    }

    protected override void OnStart()
    {
        base.OnStart();
        GamePageManager.gamePageInstance.ResetSoundRandCount();
    }


    protected override void OnShow()
    {
        base.OnShow();
        // The pencil bar is the first bar shown, which also starts the hand tip hint.
        ShowSecondBar(pencilIcons);
    }

    public void ShowSecondBar(RectTransform bar)
    {
        // Parks the current bar first so secondContent holds at most one child, which Update
        // relies on when it checks GetChild(0).
        ClearSecondBarContent();
        bar.gameObject.SetActive(true);
        bar.SetParent(secondContent);
        bar.localScale = Vector3.one;
        // Starts 30% of the bar's width to the right, then slides to 0 over 1 s after a 0.1 s
        // delay; DOKill stops any slide still running.
        bar.anchoredPosition = new Vector2(bar.sizeDelta.x * 0.3f, 0);
        secondContent.sizeDelta = new Vector2(bar.sizeDelta.x, secondContent.sizeDelta.y);
        secondContent.anchoredPosition = Vector2.zero;

        bar.DOKill();
        bar.DOAnchorPosX(0f, 1f).SetDelay(0.1f).SetEase(Ease.OutBack);

        if (bar == pencilIcons)
        {
            // Sticker colliders are turned off while drawing so touches on the bandage paint
            // instead of dragging stickers.
            foreach (var item in stickerContainer.GetComponentsInChildren<Collider2D>(true))
            {
                item.enabled = false;
            }
            if (handTip)
            {
                handTip.gameObject.SetActive(true);
                // Moves the hint by (50, 50) four times over about 3.4 s, then destroys it; after
                // that, the handTip checks are false.
                handTip.DOAnchorPos(handTip.anchoredPosition + new Vector2(50, 50), 0.85f)
                    .SetLoops(4)
                    .OnComplete(() => { Destroy(handTip.gameObject); });
            }
        }
        else
        {
            foreach (var item in stickerContainer.GetComponentsInChildren<Collider2D>(true))
            {
                item.enabled = true;
            }
            if (handTip)
            {
                // Leaving the pencil bar ends the hint at once.
                Destroy(handTip.gameObject);
            }
        }
    }

    void ClearSecondBarContent()
    {
        if (secondContent.childCount > 0)
        {
            // Moves the old bar back under this popup, far off screen at (2000, 2000), and
            // deactivates it so ShowSecondBar can reuse it later.
            var currentBar = secondContent.GetChild(0) as RectTransform;
            currentBar.SetParent(transform);
            currentBar.anchoredPosition = new Vector2(2000, 2000);
            currentBar.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        // Drawing only happens with no purchase popup open and the pencil bar current.
        if (IapPopUp.Instance == null && secondContent.childCount > 0 && secondContent.GetChild(0) == pencilIcons)
        {
            if (Input.GetMouseButton(0))
            {
                var checkHit = Physics2D.OverlapPointAll(
                                   Camera.main.ScreenToWorldPoint(Input.mousePosition),
                                   1 << LayerMask.NameToLayer("UI"));
                // Ends the stroke when the pointer is over no UI-layer collider, so moving off the
                // drawable area breaks the line.
                if (checkHit == null || checkHit.Length == 0)
                {
                    bandagePaint.EndDraw();
                    return;
                }
                // Drawing receives the screen position; the world point is used only for the hit
                // test.
                bandagePaint.Drawing(Input.mousePosition, null, false);
            }
            else if (Input.GetMouseButtonUp(0))
            {
                bandagePaint.EndDraw();
            }
        }
    }

    public void ChangePenColor(GameObject go)
    {
        // Takes the text after the last underscore; for a name ending in "_3" this selects
        // penColors[2] in DrawLine mode.
        string index = go.name.Substring(go.name.LastIndexOf("_") + 1);
        if (index == "-1")
        {
            // A suffix of -1 switches to the multicolour line mode, and the pen colour is left
            // unchanged.
            bandagePaint.paintType = RenderTexturePainter.PaintType.DrawColorfulLine;
        }
        else
        {
            bandagePaint.paintType = RenderTexturePainter.PaintType.DrawLine;
            bandagePaint.penColor = penColors[int.Parse(index) - 1];
        }
        GamePageManager.gamePageInstance.PlayRandomSound();
    }

    public void ChangeBgColor(GameObject go)
    {
        // The returned index selects an entry of _hsvs, so it must lie in 0 to 14.
        var index = DisplayGameObjects.GetIndexInParent(go);
        ChangeBgColor(index);
    }

    private void ChangeBgColor(int index)
    {
        var hsv = _hsvs[index];
		bandageMat.SetFloat("_Hue", hsv.h);
		bandageMat.SetFloat("_Saturation", hsv.s);
		bandageMat.SetFloat("_Value", hsv.v);
    }

    public void ChangePattern(GameObject go)
    {
        string suffix = go.name.Substring(go.name.LastIndexOf("_") + 1);
        // The button's name suffix picks the decorative sprite file that LoadSpriteAndReplace
        // loads into pattern.
        string path = "Level1/pattern/decorative_" + suffix + ".png";
        StartCoroutine(LoadSpriteAndReplace(path, pattern));
        GamePageManager.gamePageInstance.PlayRandomSound();
    }

    public void AddSticker(GameObject go)
    {
        // Allows at most 20 stickers; after that, only the error sound plays.
        if (stickerContainer.childCount < 20)
        {
            GamePageManager.gamePageInstance.PlayRandomSound();
            float scale = 0.8f;
            var img = go.transform.Find("Icon").GetComponent<Image>();
            var obj = new GameObject(img.sprite.name);
            obj.transform.parent = stickerContainer;
            obj.transform.localPosition = new Vector3(0, 1, -0.2f);
            // Starts at zero scale and pops to 0.8 over 0.3 s.
            obj.transform.localScale = Vector3.one * scale * 0;
            obj.transform.DOScale(Vector3.one * scale, 0.3f).SetEase(Ease.OutBack);
            var sr = obj.AddComponent<SpriteRenderer>();
            sr.sprite = img.sprite;
            // The sticker is given the UI sorting layer with order 0.
            sr.sortingLayerName = "UI";
            sr.sortingOrder = 0;
            // The trigger collider is what ShowSecondBar turns on or off.
            var col = obj.AddComponent<BoxCollider2D>();
            col.isTrigger = true;
            var drager = obj.AddComponent<SpriteDrag>();
            drager.dragCheckUGUI = false;
            drager.dragOffsetZ = -1;
            drager.isDragOriginPoint = true;
            drager.dragOffset = new Vector2(-0.25f, 0.25f);
            drager.OnEndDragAction += (SpriteDrag stickerDrag) =>
            {
                // Clears any wobble from dragging before the drop is checked.
                stickerDrag.transform.localScale = Vector3.one * scale;
                var checkHit = Physics2D.OverlapPointAll(
                                   stickerDrag.transform.position,
                                   1 << LayerMask.NameToLayer("UI"));
                // A sticker dropped over no UI-layer collider loses its drag component and shrinks
                // to zero over 0.8 s, since scale is also the duration, and is then destroyed.
                if (checkHit == null || checkHit.Length == 0)
                {
                    Transform stickerTransform = stickerDrag.transform;
                    Destroy(stickerDrag);
                    stickerTransform.DOScale(Vector3.zero, scale).SetEase(Ease.InBack)
                        .OnComplete(() => { Destroy(stickerTransform.gameObject); });
                }
            };

            // Captured by the drag handler below, so each sticker keeps its own previous pointer
            // position; it starts at zero.
            Vector3 mousePrePos = Vector3.zero;
            drager.OnDragAction += (stickerDrag) =>
            {
                var deltaX = Input.mousePosition.x - mousePrePos.x;
                // Flips the sprite to face the horizontal drag direction; a change of 0.01 pixel
                // or less keeps the current facing.
                if (Mathf.Abs(deltaX) > 0.01f)
                {
                    if (deltaX < 0)
                    {
                        drager.spriteRender.flipX = true;
                    }
                    else
                    {
                        drager.spriteRender.flipX = false;
                    }
                }
                mousePrePos = Input.mousePosition;
                
                var checkHit = Physics2D.OverlapPointAll(
                                   stickerDrag.transform.position,
                                   1 << LayerMask.NameToLayer("UI"));
                if (checkHit == null || checkHit.Length == 0)
                {
                    // Off the UI area, the sticker wobbles by a sine of the frame count and turns
                    // gray, which shows that releasing it here deletes it.
                    float tempScale = (Mathf.Sin(Time.frameCount) * 0.1f);
                    drager.transform.localScale += new Vector3(tempScale, tempScale, 1);
                    sr.color = Color.gray;
                }
                else
                {
                    // Back over the UI area, scale and colour go back to normal.
                    stickerDrag.transform.localScale = Vector3.one * scale;
                    sr.color = Color.white;
                }
            };
        }
        else
        {
            AudioManager.Instance.PlaySoundEffect("UI/Error", 1f, 0.2f);
        }
    }

    #region Color

    float[] RGBConvertToHSV(Color32 rgb)
    {
        // Channels stay in the 0 to 255 range here, and hsv[1] is set to max while hsv[2] is set
        // to the spread over max.
        float r = rgb.r, g = rgb.g, b = rgb.b;
        float[] hsv = new float[3];
        float max = System.Math.Max(r, System.Math.Max(g, b));
        float min = System.Math.Min(r, System.Math.Min(g, b));
        if (r == max)
            hsv[0] = ((g - b) / (max - min));
        if (g == max)
            hsv[0] = 2f + (b - r) / (max - min);
        if (b == max)
            hsv[0] = 4f + (r - g) / (max - min);
        hsv[0] = hsv[0] * 60.0f;
        if (hsv[0] < 0)
            hsv[0] = hsv[0] + 360;
        hsv[1] = max;
        hsv[2] = (max - min) / max;
        return hsv;
    }

    float[] rgb2hsv(Color32 color)
    {
        int r = color.r, g = color.g, b = color.b;
        float h = 0;
        float s = 0;
        float v = 0;

        float var_R;
        float var_G;
        float var_B;

        float[] hsv = new float[3];

        // Channels are normalised to 0 to 1 before comparison.
        var_R = (r / 255f);
        var_G = (g / 255f);
        var_B = (b / 255f);

        float var_Min = System.Math.Min(var_R, System.Math.Min(var_G, var_B));
        float var_Max = System.Math.Max(var_R, System.Math.Max(var_G, var_B));

        // Grey input has no hue, so hue and saturation are 0 and value is the shared channel
        // level.
        if (var_Min == var_Max)
        {
            v = var_Min;
            hsv[0] = hsv[1] = 0;
            hsv[2] = v;
            return hsv;
        }
        else
        {
            // Picks the sector by the smallest channel; for example, red (255,0,0) has blue as its
            // minimum, giving del_R 1 and del_Max 1, so h = 60*(1-1) = 0, and green (0,255,0)
            // gives 60*(3-1) = 120.
            float del_R = var_R == var_Min ? var_G - var_B : var_B == var_Min ? var_R - var_G : var_B - var_R;
            float del_Max = var_R == var_Min ? 3 : var_B == var_Min ? 1 : 5;
            h = 60 * (del_Max - del_R / (var_Max - var_Min));
            s = (var_Max - var_Min) / var_Max;
            v = var_Max;
            hsv[0] = h;
            hsv[1] = s;
            hsv[2] = v;
            return hsv;
        }
    }

    #endregion

    public void ClearAll()
    {
        var view = AlertPopUpController.Create();
        // The dialog's font size is raised by 5 before it is shown.
        view.txtInfo.fontSize += 5;
        view.Show("Delete it?", (confirmed) => {
            if (confirmed)
            {
                // On confirmation, resets colour, pattern, paint and stickers together; Destroy
                // takes effect later, so removing children inside the loop is allowed.
                ChangeBgColor(14);
                pattern.sprite = null;
                bandagePaint.ClearCanvas();
                foreach (Transform item in stickerContainer)
                {
                    Destroy(item.gameObject);
                }
            }
        });
    }


    protected override void OnClose()
    {
        base.OnClose();
        // The random sound counter is reset on both open and close.
        GamePageManager.gamePageInstance.ResetSoundRandCount();
    }
}

public class GameRolePainSoundPlayer : MonoBehaviour
{
    public float minInterval = 3;
    public float maxInterval = 10;
    public string painSoundPath;
    public string treatSoundPath;
    float _painInterval;
    float _elapsed;
    bool _isStartLoop;
    /// <summary>
    /// Awake overwrites this each time, so Instance returns the most recently awakened player.
    /// </summary>
    static GameRolePainSoundPlayer m_instance;
    int _playIndex = 0;

    void Awake()
    {
        m_instance = this;
    }

    void Start()
    {
        ResetInterval();
    }
    public static GameRolePainSoundPlayer Instance { get { return m_instance; } }

    void ResetInterval()
    {
        // A new random wait between minInterval and maxInterval is chosen after each pain sound.
        _painInterval = UnityEngine.Random.Range(minInterval, maxInterval);
    }

    public void StartLoopPainSound()
    {
        _isStartLoop = true;
    }

    public void StopLoopPainSound()
    {
        _isStartLoop = false;
    }

    public void PlayTreatSound(string soundPath = "")
    {
        // A non-empty path is played and stored; an empty one replays the stored treat sound.
        if (soundPath != string.Empty)
        {
            AudioManager.Instance.PlaySoundEffect(soundPath);
            treatSoundPath = soundPath;
        }
        else
        {
            AudioManager.Instance.PlaySoundEffect(treatSoundPath);
        }

        // A treatment also stops the stored pain sound.
        if (painSoundPath != string.Empty)
        {
            AudioManager.Instance.StopSoundEffect(painSoundPath);
        }
    }

    public void PlayPainSound(string soundPath = "")
    {
        if (soundPath != string.Empty)
        {
            AudioManager.Instance.PlaySoundEffect(soundPath);
            painSoundPath = soundPath;
        }
        else if (painSoundPath != string.Empty)
        {
            AudioManager.Instance.PlaySoundEffect(painSoundPath);
        }
    }

    public void RandomPlayTreatSound(string soundPath = "")
    {
        // Plays on the first of every three calls: the counter goes 1 (play), 2, 3, then resets to
        // 0.
        if (++_playIndex == 1)
        {
            PlayTreatSound(soundPath);
        }

        if (_playIndex == 3)
        {
            _playIndex = 0;
        }
    }

    void Update()
    {
        if (!_isStartLoop)
        {
            return;
        }

        // Counts up only while the loop is on, and restarts from zero after each pain sound plays.
        _elapsed += Time.deltaTime;
        if (_elapsed > _painInterval)
        {
            _elapsed = 0;
            PlayPainSound(string.Empty);
            ResetInterval();
        }
    }
}
