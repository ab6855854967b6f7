/*
 * Runs the in-level UI. Awake looks up the home, store and more-game buttons, the bottom plates,
 * the hand hints, the second bar and the icon rows, and wires each icon button to send an
 * "OnChange…" message to the game view controller. Start collects the BaseTool components under
 * the plates, adds their completion checks to the view controller's tools list and hooks hover
 * messages on trigger tools. ShowUI, ShowNextPlate, HidePlate, ShowSecondBar and HideSecondBar
 * then animate these pieces with DOTween, using _nowPlateIndex as the cursor over the plate
 * children. ShowUI and the second-bar methods show BlockLayer while their transitions run.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.Events;
using UnityEngine.UI;

public class BaseGameUIController : MonoBehaviour {


    [HideInInspector]
    public RectTransform btnHome;
    [HideInInspector]
    public RectTransform btnStore;
    [HideInInspector]
    public RectTransform btnMoregame;
    [HideInInspector]
    public RectTransform secondBar;
    [HideInInspector]
    public RectTransform m_SecondContent;
    [HideInInspector]
    public RectTransform handTip, handClickTip;
    [HideInInspector]
    public RectTransform bottomPlatesParent;

    //引导动画
    private Sequence m_HandTipQue;

    [Header("【自动查找Bottom_Anchor/SecondIcons】")]
    public HorizontalLayoutGroup[] SecondIcons;
    [Header("【自动查找Bottom_Anchor/BottomPlates】")]
    public BaseTool[] tools;
    [HideInInspector]
    protected int _nowPlateIndex = -1;
    [HideInInspector]
    public int platesCount;

    static TweenCallback ok;


    protected virtual void Awake()
    {
        // GameObject.Find searches the whole scene by name, while the lookups below use
        // transform.Find and only search under this object.
        this.btnHome = GameObject.Find("HomeBtn").GetComponent<RectTransform>();
        this.btnStore = GameObject.Find("StoreBtn").GetComponent<RectTransform>();
        this.btnMoregame = GameObject.Find("MoreBtnInGame").GetComponent<RectTransform>();

        Transform _transform = this.transform.Find("Bottom_Anchor/BottomPlates");
        if (_transform)
        {
            //得到补丁条
            this.bottomPlatesParent = _transform.GetComponent<RectTransform>();
        }
        //记录补丁条数量
        if (this.bottomPlatesParent != null)
        {
            this.platesCount = this.bottomPlatesParent.childCount;
        }

        //手指引导框
        handTip = transform.Find("HandUITip").GetComponent<RectTransform>();

        //手指点击
        handClickTip = transform.Find("HandClickTip").GetComponent<RectTransform>();

        //屏底栏，工具、衣服、饰品，滚动条
        Transform _secondBar = this.transform.Find("Bottom_Anchor/SecondBar");
        if (_secondBar)
        {
            this.secondBar = _secondBar.GetComponent<RectTransform>();
            Transform _content = this.secondBar.Find("ScrollBar/Viewport/Content");
            if (_content)
            {
                this.m_SecondContent = _content.GetComponent<RectTransform>();
            }
        }

        //工具、衣服、饰品、取色针、布景等按钮群
        Transform _icons = this.transform.Find("Bottom_Anchor/SecondIcons");
        if (_icons != null)
        {
            // Includes HorizontalLayoutGroups on any depth of children, and on the SecondIcons
            // object itself if it has one.
            SecondIcons = _icons.GetComponentsInChildren<HorizontalLayoutGroup>();
        }
        if (SecondIcons != null)
        {
            foreach (HorizontalLayoutGroup hl in SecondIcons)
            {
                // Every icon row starts hidden. ShowSecondBar activates one row at a time.
                hl.gameObject.SetActive(false);
                foreach (Transform child in hl.transform)
                {
                    //屏底工具、衣服、布景按钮的点击事件
                    ToolIconButton btn = child.GetComponent<ToolIconButton>();
                    btn.onClickEvent.RemoveAllListeners();
                    // The foreach variables hl and btn are fresh for each iteration, so each
                    // lambda sends its own row and button.
                    btn.onClickEvent.AddListener(() =>
                    {
                        //该图标所在的工具栏必须命名为：ToolIcons/ClothIcons/AccessoriesIcons/PickerIcons/BackgroundIcons！
                        string methodName = "OnChange" + hl.name.Substring(0, hl.name.Length - 5);
                        GamePageManager.gamePageInstance.baseGameViewController.SendMessage(methodName, btn.gameObject);
                    });
                    btn.onClickEvent.AddListener(() =>
                    {
                        this.secondBar.GetComponent<SecondScrollView>().CloseBtnAnimation();
                    });
                }
            }
        }
    }

    void Start()
    {
        if(this.bottomPlatesParent)
        {
            // Runs in Start rather than Awake, so the view controller reached through
            // GamePageManager is expected to exist by then.
            this.SetUpAllCollisionTriggerTools(this.bottomPlatesParent);
        }
    }

    //工具操控
    #region
    protected void SetUpAllCollisionTriggerTools(Transform p)
    {
        //找到所有工具
        this.tools = p.GetComponentsInChildren<BaseTool>(true);
        string id = "Level" + GamePageManager.gamePageInstance.currentLevelIndex;
        // Counts only trigger tools, so the first trigger tool is 1 even if plain tools come
        // before it.
        int triggerToolNumber = 1;
        foreach (BaseTool tool in this.tools)
        {
            //先获得所有工具的“完成检查”组件....
            GamePageManager.gamePageInstance.baseGameViewController.tools.Add(tool.GetComponent<UIToolCompleteCheck>());
            CollisionTriggerTool triggerTool = tool.GetComponent<CollisionTriggerTool>();
            if (null == triggerTool)
            {//必须是碰撞器为Trigger的工具类型，否则跳过
                continue;
            }

            // Drops the last four characters of the tool name. For example, the second trigger
            // tool named "BrushTool" gives "OnTool2BrushHover".
            string methodName = "OnTool" + triggerToolNumber + triggerTool.name.Substring(0, triggerTool.name.Length - 4) + "Hover";
            //工具碰撞后的接口
            triggerTool.onHoverCollisionsEvt.AddListener(() =>
            {
                GamePageManager.gamePageInstance.baseGameViewController.SendMessage(methodName, triggerTool);
            });

            // Only video-locked tools get an id, built from the level index and the tool name.
            if (triggerTool.lockType == BaseTool.LockType.Video)
            {
                //该工具的回调id：关卡名_tool_工具名(可能是“左工具”；可能是“右工具”)
                triggerTool.id = id + "_tool_" + triggerTool.name;
            }
            triggerToolNumber++;
        }
    }
    #endregion


    #region interface

    public void UnlockToolsAndDecoras()
    {
        //衣服、工具、饰品等群
        foreach (HorizontalLayoutGroup icons in this.SecondIcons)
        {
            UnlockToolIcons(icons.GetComponent<RectTransform>());
        }
    }

    private void UnlockToolIcons(Transform icons)
    {
        if (icons)
        {
            ToolIconButton[] toolIconButtons = icons.GetComponentsInChildren<ToolIconButton>(true);
            for (int i = 0; i < toolIconButtons.Length; i++)
            {
                // Called on every ToolIconButton, including inactive ones, because of the true
                // flag.
                toolIconButtons[i].Unlock(false);
            }
        }
    }

    /// <summary>
    /// 完整版才有锁定关卡，解锁全部关卡
    /// </summary>
    public void UnlockLevels()
    {
        foreach (BaseTool tool in this.tools)
        {
            if (tool.iapShopType == IapPopUp.IapShopType.Full_Level)
            {
                tool.Unlock();
            }
        }
    }


    /// <summary>
    /// 隐藏手指引导
    /// </summary>
    public void HideHandTip()
    {
        //杀死引导动画
        m_HandTipQue.Kill(false);

        // Stopping the tween alone would leave the hand visible where it stopped.
        handTip.gameObject.SetActive(false);
    }
    /// <summary>
    /// 手指引导
    /// </summary>
    public void ShowHandTip(Vector3 startPos, Vector3 endPos, float duration)
    {
        //杀死引导动画
        m_HandTipQue.Kill(false);

        handTip.gameObject.SetActive(true);
        // Resets the alpha the previous loop may have faded to zero.
        handTip.GetComponentInChildren<Image>().color = Color.white;
        handTip.position = startPos;
        //设置手指图标为最后一个兄弟节点
        handTip.transform.SetAsLastSibling();

        //引导动画
        m_HandTipQue = DOTween.Sequence().Append(handTip.GetComponentInChildren<Image>().DOFade(1.0f, 0.2f)).Append(handTip.DOMove(endPos, duration).SetEase(Ease.OutSine)).Append(handTip.GetComponentInChildren<Image>().DOFade(0f, 0.2f)).AppendInterval(0.2f).SetLoops(-1);

        //执行动画
        m_HandTipQue.Play();
    }

    /// <summary>
    /// 隐藏点击手指
    /// </summary>
    public void HideHandClickTip()
    {
        handClickTip.gameObject.SetActive(false);
    }
    /// <summary>
    /// 点击手指
    /// </summary>
    public void ShowHandClickTip(Vector3 pos)
    {
        //设置手指图标为最后一个兄弟节点
        handClickTip.SetAsLastSibling();
        handClickTip.transform.position = pos;
        handClickTip.gameObject.SetActive(true);
    }

    /// <summary>
    /// 显示UI
    /// </summary>
    /// <param name="delay">Delay.</param>
    public IEnumerator ShowUI(float delay = 0.0f)
    {
        // Blocks input during the delay. The plate slide and button drops then start without
        // waiting.
        BlockLayer.Show("BlockLayer2");
        yield return new WaitForSeconds(delay);

        //关卡中，场景右下角的画框，第一次出现
        this.ShowNextPlate();
        //阻挡遮罩消失
        BlockLayer.Remove();

        //“保存”、商店”按钮，飞入屏幕
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1.0f);
        // The three buttons drop to y -60 one after another, at 0, 0.1 and 0.2 s.
        this.btnStore.DOAnchorPosY(-60.0f, 0.2f).SetEase(Ease.OutBack);

        this.btnHome.DOAnchorPosY(-60.0f, 0.2f).SetDelay(0.1f).SetEase(Ease.OutBack);
        this.btnMoregame.DOAnchorPosY(-60.0f, 0.2f).SetDelay(0.2f).SetEase(Ease.OutBack);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1.0f, 0.2f);
    }

    /// <summary>
    /// 打开屏底栏
    /// </summary>
    /// <param name="index">对应屏底栏序号</param>
    public void ShowSecondBar(int index)
    {
        // The index refers to the SecondIcons order from Awake.
        this.ShowSecondBar(this.SecondIcons[index].GetComponent<RectTransform>());
    }

    /// <summary>
    /// 打开屏底栏
    /// </summary>
    /// <param name="bar">对应屏底栏</param>
    public void ShowSecondBar(RectTransform bar)
    {
        BlockLayer.Show("BlockLayer2");
        // Sends the row shown last back out of the content before reparenting the new one, because
        // the content holds one row at a time.
        this.ClearSecondBarContent();

        this.secondBar.gameObject.SetActive(true);
        this.secondBar.GetComponent<SecondScrollView>().Show(0.5f);

        bar.gameObject.SetActive(true);
        // Reparenting keeps world scale, so localScale is reset right after.
        bar.SetParent(m_SecondContent);
        bar.localScale = Vector3.one;
        // Starts the row half its width to the left, then tweens it to 0 from 1.4 s below.
        bar.anchoredPosition = new Vector2(-bar.sizeDelta.x / 2, 0);
        // A left pivot and a width equal to the row let the scroll view fit its content to this
        // row alone.
        m_SecondContent.pivot = new Vector2(0, 0.5f);
        m_SecondContent.sizeDelta = new Vector2(bar.sizeDelta.x, m_SecondContent.sizeDelta.y);
        m_SecondContent.anchoredPosition = Vector2.zero;
        // Cancels any slide still running from an earlier show or hide, so the new rise does not
        // fight it.
        this.secondBar.DOKill();
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1.0f, 1.0f);
        // The bar rises to y 416 after 1 s. Input is unblocked only when it arrives.
        this.secondBar.DOAnchorPosY(416f, 0.4f).SetDelay(1.0f).SetEase(Ease.OutBack).OnComplete(delegate ()
        {
            BlockLayer.Remove();
        });
        //点击的图标顶到最左边，加快点击响应
        bar.DOKill();
        bar.DOAnchorPosX(0, 0.75f, false).SetDelay(1.4f).SetEase(Ease.InOutSine);
    }

    /// <summary>
    /// 关闭屏底栏
    /// </summary>
    public void HideSecondBar()
    {
        BlockLayer.Show("BlockLayer2");
        this.secondBar.DOKill();
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1.0f, 0.4f);
        //从当前位置往下退出屏幕
        this.secondBar.GetComponent<SecondScrollView>().Hide();
        // The bar slides down to y -284 after the SecondScrollView hide has 0.4 s to run. The
        // toggle reset and deactivation wait until it is off screen.
        secondBar.DOAnchorPosY(-284f, 0.4f).SetDelay(0.4f).SetEase(Ease.InBack).OnComplete(() =>
        {

            //初始化，为一健穿衣，关闭可选衣服的下拉列表====
            //遍历衣服布景按钮组
            foreach (RectTransform item in m_SecondContent)
            {
                ToggleGroup tg = item.GetComponent<ToggleGroup>();
                // ToggleGroup allows switch-off only briefly, so every toggle can be turned off.
                // Restoring false afterwards makes the group again keep one toggle on once the
                // user picks.
                tg.allowSwitchOff = true;
                //遍历组方法一
                foreach (RectTransform i in item)
                {
                    i.GetComponent<Toggle>().isOn = false;
                }
                tg.allowSwitchOff = false;
            }
            //====
            BlockLayer.Remove();
            this.secondBar.gameObject.SetActive(false);
            this.secondBar.Find("CloseBtn").gameObject.SetActive(false);
        });
        // The Confirmed message is sent at once, before the slide-down finishes. A row named
        // "ToolIcons" gives "OnToolConfirmed".
        RectTransform currentBar = m_SecondContent.GetChild(0) as RectTransform;
        string methodName = "On" + currentBar.name.Substring(0, currentBar.name.Length - 5) + "Confirmed";
        GamePageManager.gamePageInstance.baseGameViewController.SendMessage(methodName);
    }

    /// <summary>
    /// 清空展示栏
    /// </summary>
    void ClearSecondBarContent()
    {
        //把该屏底栏，移回栏底
        if (m_SecondContent.childCount > 0)
        {
            // Only child 0 is moved. ShowSecondBar keeps a single row in the content.
            RectTransform currentBar = m_SecondContent.GetChild(0) as RectTransform;
            currentBar.SetParent(this.transform);//把该工具条和内容滑动框隔离
            // Puts the detached row far off screen before hiding it.
            currentBar.anchoredPosition = new Vector2(2000, 2000);
            currentBar.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 进入下一个画框
    /// </summary>
    /// <returns><c>true</c>, 有下一个画框, <c>false</c> 结束.</returns>
    public bool ShowNextPlate()
    {
        // Every tween in this method waits at least this long. The incoming plate waits a further
        // 0.8 s, so it enters after the outgoing plate starts leaving.
        float delayPlate = 0.5f;
        RectTransform nowPlate = null, nextPlate = null;
        int nextPlateIndex = this._nowPlateIndex + 1;
        // Example with platesCount 3: at index -1, plate 0 slides in. At index 1, plate 1 leaves
        // and plate 2 enters. At index 2, the next index equals the count, so plate 2 only leaves
        // and the method returns false.
        if (nextPlateIndex < this.platesCount)
        {
            if (this._nowPlateIndex >= 0)
            {
                nowPlate = this.bottomPlatesParent.GetChild(this._nowPlateIndex).GetComponent<RectTransform>();
            }
            nextPlate = this.bottomPlatesParent.GetChild(nextPlateIndex).GetComponent<RectTransform>();
            nextPlate.gameObject.SetActive(true);
        }
        else if (nextPlateIndex == this.platesCount && this._nowPlateIndex >= 0)
        {
            nowPlate = this.bottomPlatesParent.GetChild(this._nowPlateIndex).GetComponent<RectTransform>();
        }

        if (nextPlate)
        {
            // SetRelative moves the plate 768 units left from where it sits now.
            nextPlate.DOAnchorPosX(-768f, 0.7f).SetRelative().SetDelay(0.8f + delayPlate);
            // The index grows only when a plate comes in, so after the last plate it stays on that
            // plate.
            this._nowPlateIndex++;
            AudioManager.Instance.PlaySoundEffect("tray_in", 1.0f, 0.8f + delayPlate);
        }
        if (nowPlate)
        {
            nowPlate.DOAnchorPosX(768f, 0.7f).SetRelative().OnComplete(() =>
            {
                nowPlate.gameObject.SetActive(false);
            }).SetDelay(delayPlate);
            AudioManager.Instance.PlaySoundEffect("tray_out", 1.0f, delayPlate);
        }
        // UnityEngine.Object converts to false when null, so this returns whether a new plate came
        // in.
        return nextPlate;
    }

    /// <summary>
    /// No-return wrapper around ShowNextPlate.
    /// </summary>
    public void NextPlate()
    {
        ShowNextPlate();
    }

    /// <summary>
    /// 没有你下一个画框了，当前画框飞出
    /// </summary>
    public void HidePlate()
    {
        float delayPlate = 0.5f;
        RectTransform nowPlate = null;
        // Uses the same cases as ShowNextPlate, but only slides the current plate out and leaves
        // _nowPlateIndex unchanged.
        int nextPlateIndex = this._nowPlateIndex + 1;
        if (nextPlateIndex < this.platesCount)
        {
            if (this._nowPlateIndex >= 0)
            {
                nowPlate = this.bottomPlatesParent.GetChild(this._nowPlateIndex).GetComponent<RectTransform>();
            }
        }
        else if (nextPlateIndex == this.platesCount && this._nowPlateIndex >= 0)
        {
            nowPlate = this.bottomPlatesParent.GetChild(this._nowPlateIndex).GetComponent<RectTransform>();
        }

        if (nowPlate)
        {
            nowPlate.DOAnchorPosX(768f, 0.7f).SetRelative().OnComplete(() =>
            {
                nowPlate.gameObject.SetActive(false);
            }).SetDelay(delayPlate);

        }
    }

    #endregion
}
