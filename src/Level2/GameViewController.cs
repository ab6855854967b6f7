/*
 * Runs the level's surgery scene on the main armature. The intro story plays zoomed in on the
 * head, then the view zooms out and hands control to the caller. Each tool's hover handler
 * animates the tool, changes the armature, and reports progress through SetToolDone or
 * ToolFinished. The scalpel handler stores the tool so that the later scalpel-choice handlers can
 * reuse it. When the base class reports that all tools are done, the tool plate is hidden and the
 * finish story runs, ending in OnGameDone.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Level2
{
    public class GameViewController : BaseGameViewController
    {
        [Space]
        public LevelStartStory startStory;
        public LevelFinishStory finishStory;
        /// <summary>
        /// Set by OnTool4Scalpel1v2Hover. OnChangeScalpel and OnScalpelChoose dereference it, so
        /// they need the scalpel hover to have run first, or this field to be assigned elsewhere.
        /// </summary>
        public CollisionTriggerTool scalpelTool;
        public ParticleSystem Smoke;
        /// <summary>
        /// Cached in Awake. It is the anchor passed to ToolFinished by several handlers and the
        /// landing point for the new skull piece.
        /// </summary>
        private Transform skullnewPos;
        private Transform suitmanline;
        private RenderTexturePainter hairMaskPainter;

        /// <summary>
        /// Latches after the first OnScalpelChoose, so later calls do nothing.
        /// </summary>
        private bool isChoosed;

        /// <summary>
        /// Counts touched skull colliders. OnSkullTouch disables each collider it counts, so no
        /// collider is counted twice.
        /// </summary>
        private int touchNum;

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        private void Awake()
        {
            // These paths must exist under the main armature. Transform.Find returns null on a
            // miss, and the GetComponent call on the next lookup would then throw.
            skullnewPos = mainArmature.transform.Find("slots/skullnewPos");
            suitmanline = mainArmature.transform.Find("slots/face/suitmanline");
            hairMaskPainter = mainArmature.transform
                .Find("slots/hair/shaverTarget").GetComponent<RenderTexturePainter>();
        }

        public void ShowStory(System.Action callBack)
        {
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
            // Fires for every animation the start story plays. Clip "27" turns the smoke on and
            // clip "30" turns it off, so the smoke lasts between those two clips.
            startStory.OnArmatureAnimationCallBack += (armature, animName) =>
            {
                if (animName == "27")
                {
                    Smoke.gameObject.SetActive(true);
                    Smoke.Play();
                }

                if (animName == "30")
                {
                    HideSmoke();
                }
            };
            startStory.StartStory();
            // When the story ends, the container is activated and ZoomOut undoes the head zoom
            // from Start. The caller's callback and the looping pain sound wait until the zoom-out
            // finishes.
            startStory.OnStoryEnd += () =>
            {
                container.gameObject.SetActive(true);
                ZoomOut(() =>
                {
                    callBack();
                    GameRolePainSoundPlayer.Instance.StartLoopPainSound();
                });
            };
        }

        public void HideSmoke()
        {
            Smoke.Stop();
            Smoke.gameObject.SetActive(false);
        }

        private void Start()
        {
            // The level opens zoomed on the head, and ZoomOut reverses this once the intro story
            // ends.
            ZoomInHead();
        }


        public void StartGame()
        {
        }

        protected override void PreLoadComplete()
        {
            base.PreLoadComplete();
        }

        /// <summary>
        /// Tweens only the container, not the background, and has no completion callback.
        /// </summary>
        public void ZoomInBody()
        {
            container.DOScale(1.5f, 0.4f).SetEase(Ease.OutQuart);
            container.DOLocalMove(new Vector3(-0.31f, 2.64f), 0.4f).SetEase(Ease.OutQuart);
        }

        /// <summary>
        /// The callback hangs on the container's move tween. The background tweens use the same
        /// duration and ease, so all four finish together after 2 s.
        /// </summary>
        public void ZoomInHead(System.Action callback=null)
        {
            var time = 2f;
            var ease = Ease.OutQuad;
            container.DOScale(1.3f, time).SetEase(ease);
            container.DOLocalMove(new Vector3(0.2f, -0.5f), time).SetEase(ease).OnComplete(() =>
            {
                if (callback!=null)
                {
                    callback();
                }
            });
            bg.DOScale(1.2f, time).SetEase(ease);
            bg.DOLocalMove(new Vector3(0.2f, 0.5f), time).SetEase(ease);
        }

        /// <summary>
        /// Returns the container and background to scale 1 at the origin over 1.2 s. The callback
        /// fires when the container's move completes.
        /// </summary>
        public void ZoomOut(System.Action callback=null)
        {
            var time = 1.2f;
            var ease = Ease.OutQuad;
            container.DOScale(1f, time).SetEase(ease);
            container.DOLocalMove(Vector3.zero, time).SetEase(ease).OnComplete(() =>
            {
                if (callback!=null)
                {
                    callback();
                }
            });
            bg.DOScale(1f, time).SetEase(ease);
            bg.DOLocalMove(Vector3.zero, time).SetEase(ease);
        }

        private void ShowMainArmature()
        {
        }


        public void OnTool1Masklv2Hover(CollisionTriggerTool tool)
        {
            // Drag is disabled so the tool can't be moved while it travels and the sleep animation
            // plays.
            tool.SetDragEnable(false);
            CommonToolLogicManager.Instance.HandleMoveToTarget(tool,
                LevelPageManager.Instance, () =>
                {
                    AudioManager.Instance.PlaySoundEffect("inhale");
                    AudioManager.Instance.PlaySoundEffect("exhale", 1, 2f);
                    // Blends into "2get_sleep". Only when it ends does the armature switch to the
                    // sleeping idle and the tool return and count as done.
                    mainArmature.PlayAnimation("2get_sleep", () =>
                    {
                        mainArmature.PlayAnimation("3standby_sleep", 0.5f);
                        tool.drager.BackPosition();
                        SetToolDone(tool.gameObject);
                    }, 0.5f);
                });
        }


        public void ShaverFinishEvent(ScribbleCleanTool tool)
        {
            // The hair mask is cleared before the tool returns. ToolFinished is then anchored on
            // the painter's transform rather than skullnewPos.
            hairMaskPainter.ClearCanvas();
            tool.drager.BackPosition();
            ToolFinished(hairMaskPainter.transform, LevelPageManager.Instance, tool);
        }


        public void OnTool2CottonScissorlv2Hover(CollisionTriggerTool tool)
        {
            CommonToolLogicManager.Instance.HandleErase(tool,
                LevelPageManager.Instance, () => { SetToolDone(tool.gameObject); }, 0.01f);
        }


        public void OnTool3Markpenlv2Hover(CollisionTriggerTool tool)
        {
            // The first callback runs once the slot color change completes. The second plays the
            // marker sound as painting progresses.
            CommonToolLogicManager.Instance.HandleSlotColorChange(tool, Color.white,
                () => { ToolFinished(skullnewPos, LevelPageManager.Instance, tool); },
                () => { AudioManager.Instance.PlaySoundEffect("marker_paint"); });
        }

        public void OnTool4Scalpel1v2Hover(CollisionTriggerTool tool)
        {
            var targetTrans = tool.currentCollider.transform;
            // The target collider's "Arrow" hint is hidden as soon as the tool reaches it.
            targetTrans.Find("Arrow").gameObject.SetActive(false);
            scalpelTool = tool;
            CommonToolLogicManager.Instance.HandleSlotColorChange(tool, Color.white,
                () =>
                {
                    ToolFinished(skullnewPos, LevelPageManager.Instance, tool);
                    // Hides every suture-line slot except children 8 through 15 by setting
                    // displayIndex to -1. With 20 children, indices 0–7 and 16–19 are hidden and
                    // 8–15 stay visible.
                    for (int i = 0; i < suitmanline.Find("slots").childCount; i++)
                    {
                        if (i < 8 || i > 15)
                        {
                            suitmanline.Find("slots").GetChild(i).GetComponent<Bone2D.Slot>().displayIndex = -1;
                        }
                    }

                    mainArmature.PlayAnimation("4cut_scalp2");
                }, () => { AudioManager.Instance.PlaySoundEffect("knife_cut"); });
        }

        public void OnChangeScalpel(GameObject go)
        {
            // Copies the chosen item's icon onto both the tool's inner "Tool" image and its own
            // Image.
            var spr = go.transform.Find("Icon").GetComponent<Image>().sprite;
            scalpelTool.transform.Find("Tool").GetComponent<Image>().sprite = spr;
            scalpelTool.GetComponent<Image>().sprite = spr;
            // The handler reapplies the sprite after every drag tween finishes, so the choice
            // survives the tool returning. Each call adds another handler.
            scalpelTool.drager.OnTweenOverAction += obj =>
            {
                scalpelTool.GetComponent<Image>().sprite = spr;
            };
        }

        public void OnScalpelConfirmed()
        {
        }

        public void OnScalpelChoose()
        {
            if (isChoosed)
            {
                return;
            }

            isChoosed = true;
            // The scalpel goes back to its slot before the second tool bar (index 0) opens.
            scalpelTool.drager.BackPosition();
            LevelPageManager.Instance.uiController.ShowSecondBar(0);
        }

        public void OnTool5Scissorlv2Hover(CollisionTriggerTool tool)
        {
            var currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            // ToolFinished is not called here. It runs when a drag tween later completes, which is
            // the BackPosition at the end of the sequence below.
            tool.drager.OnTweenOverAction += obj =>
            {
                ToolFinished(currentTarget, LevelPageManager.Instance, tool);
            };
            tool.SetDragEnable(false);
            // This is the offset from the tool's trigger point to the collider. With SetRelative,
            // the move places the trigger point on the target. The cast to Vector2 drops z, so
            // depth is unchanged.
            var gotoPos = (Vector2) (tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position);
            tool.transform.DOMove(gotoPos,0.3f)
                .SetRelative().OnComplete(() =>
                {
                    // The sequence is a 1 s shake, then "5cut_skull". After 0.4 s the skin on the
                    // tool appears and is pulled 6 units along x with an InBack ease. The tool's
                    // first child is then hidden and the tool returns.
                    tool.transform.DOShakeRotation(1f,10,10,30).OnComplete(()=>
                    {
                        mainArmature.PlayAnimation("5cut_skull",1f);
                        StartCoroutine(DelayCallBack(0.4f,() =>
                        {
                            // 拉扯人皮
                            tool.transform.GetChild(0).Find("slots/newskin").gameObject.SetActive(true);
                            AudioManager.Instance.PlaySoundEffect("remove_skin");
                            tool.transform.DOMoveX(6,0.8f).SetRelative().SetEase(Ease.InBack).OnComplete(()=>
                            {
                                tool.transform.GetChild(0).gameObject.SetActive(false);
                                tool.drager.BackPosition();
                            });
                            
                        }));
                        
                    });

                });
              
        }

        public void OnTool6Chainsawlv2Hover(CollisionTriggerTool tool)
        {
            CommonToolLogicManager.Instance.HandleSlotColorChange(tool, Color.white,
                () =>
                {
                    tool.SetDragEnable(false);
                    tool.drager.BackPosition();
                    SetToolDone(tool.gameObject);
                    // Unlike the other ToolFinished calls, this one gets no tool argument. The
                    // tool was already returned and marked done just above.
                    ToolFinished(skullnewPos, LevelPageManager.Instance);
                    mainArmature.PlayAnimation("6move_skull", () =>
                    {
                        mainArmature.PlayAnimation("7standby_noskull", 0.5f);
                    }, 0.5f);
                }, () => { });
        }

        public void OnTool7Extractorlv2Hover(CollisionTriggerTool tool)
        {
            CommonToolLogicManager.Instance.HandleErase(tool,
                LevelPageManager.Instance, () => { SetToolDone(tool.gameObject); }, 0.01f);
        }

        public void OnTool8Skullnewlv2Hover(CollisionTriggerTool tool)
        {
            var currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            AudioManager.Instance.PlaySoundEffect("place");
            tool.SetDragEnable(false);
            var trs = tool.transform.GetChild(0);
         
            // This is the offset between the tool's first child and skullnewPos. The relative move
            // lands that child on the skull slot.
            var pos = (Vector2) (skullnewPos.position - trs.position);
            tool.transform.DOMove(pos, 0.3f).SetRelative().OnComplete(() =>
            {
                tool.drager.BackPosition();
                // Shows the second child of the target's parent. This handler does not mark the
                // tool done itself.
                currentTarget.parent.GetChild(1).gameObject.SetActive(true);
            });
        }

        public void OnSkullTouch(Collider2D curCollider)
        {
            AudioManager.Instance.PlaySoundEffect("UI/select", 1, 1f);
            // Disabling the collider keeps a second tap on the same spot from counting.
            curCollider.enabled = false;
            touchNum++;
            // Uses >=, so each touch after the fourth runs SetToolDone again.
            if (touchNum >= 4)
            {
                SetToolDone(tools[8].gameObject);
            }
        }

        public void OnTool9Ointmentlv2Hover(CollisionTriggerTool tool)
        {
            var targetTrans = tool.currentCollider.transform;
            targetTrans.Find("Arrow").gameObject.SetActive(false);
            AudioManager.Instance.PlaySoundEffect("squeezecream", 1, 1f);
            tool.SetDragEnable(false);
            // The ointment plays on the tool's own child armature. The tool is returned and marked
            // done only when "2animation" ends.
            var arm = tool.GetComponentInChildren<Bone2D.Armature>();
            arm.PlayAnimation("2animation", () =>
            {
                tool.drager.BackPosition();
                SetToolDone(tool.gameObject);
                arm.PlayAnimation("1standby", 0.5f);
            }, 0f);
        }

        public void OnTool10Cliplv2Hover(CollisionTriggerTool tool)
        {
            var targetTrans = tool.currentCollider.transform;
            targetTrans.Find("Arrow").gameObject.SetActive(false);
            tool.SetDragEnable(false);
            tool.transform.DOShakeRotation(1f,10,10,30).OnComplete(()=>
            {
                AudioManager.Instance.PlaySoundEffect("put");
                mainArmature.PlayAnimation("8standby_newscalp", 1f);
                // The 0.4 s delay gives "8standby_newscalp" time to start before the visuals
                // change. The first suture line is swapped for "suitmanline2", the wound's first
                // child is hidden, and the skin carried by the tool since the scissor step is
                // turned off.
                StartCoroutine(DelayCallBack(0.4f,() =>
                {
                    suitmanline.gameObject.SetActive(false);
                    mainArmature.transform.Find("slots/scalp_wound3").GetChild(0).gameObject.SetActive(false);
                    mainArmature.transform.Find("slots/face/suitmanline2").gameObject.SetActive(true);
                    tool.transform.GetChild(0).Find("slots/newskin").gameObject.SetActive(false);
                    tool.drager.BackPosition();
                    SetToolDone(tool.gameObject);
                }));
            
            });
        }

        public void OnTool11Weldinglv2Hover(CollisionTriggerTool tool)
        {
            var targetTrans = tool.currentCollider.transform;
            targetTrans.Find("Arrow").gameObject.SetActive(false);
            // Uses Color.clear as the target color, unlike the white used by the marker, scalpel
            // and chainsaw. The no-op progress callback means no sound plays during the change.
            CommonToolLogicManager.Instance.HandleSlotColorChange(tool, Color.clear,
                () =>
                {
                    ToolFinished(skullnewPos, LevelPageManager.Instance, tool);
                    // Plays "9weak_up" and then settles into "10standby_cure".
                    mainArmature.PlayAnimation("9weak_up", () =>
                    {
                        mainArmature.PlayAnimation("10standby_cure", 0.5f);
                    }, 0.5f);
                }, () => { });
        }

        protected override void OnAllToolsDone()
        {
            StartCoroutine(StartFinishStory());
        }

        IEnumerator StartFinishStory()
        {
            LevelPageManager.Instance.uiController.HidePlate();
            // 0.7s gives the tool plate time to hide before the finish story starts.
            yield return new WaitForSeconds(0.7f);
            // Subscribed just before StartStory, so the level ends through OnGameDone when the
            // finish story's timeline runs out.
            finishStory.OnStoryEnd += OnGameDone;
            finishStory.StartStory();
        }

        protected override void OnGameDone()
        {
            base.OnGameDone();
        }
    }
}
