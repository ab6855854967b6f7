/*
 * Drives level 3's operation scene: zooms of the container and background, the opening story, and
 * one hover handler per tool. Each handler gets a CollisionTriggerTool whose currentCollider is
 * the target it reached. The handler plays tool and armature animations, then reports with
 * ToolFinished or SetToolDone. Several handlers share state: skullnewPos and hairMaskPainter are
 * looked up in Awake, and scalpelTool and chainsawTool are stored by their hover handlers for
 * later callbacks. The chainsaw step continues through brain taps counted in brainAnimIndex. When
 * the base class reports all tools done, the plate is hidden and the finish story runs before
 * OnGameDone.
 */
using System;
using System.Collections;
using Bone2D;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Level3{
    
    public class GameViewController : BaseGameViewController
    {
        [Space]
        public LevelStartStory startStory;
        public LevelFinishStory finishStory;
        public CollisionTriggerTool scalpelTool;
        /// <summary>
        /// An armature slot transform, used as the target passed to ToolFinished by several tools
        /// and as the position of the brain tap hint.
        /// </summary>
        private Transform skullnewPos;
        private RenderTexturePainter hairMaskPainter;
        /// <summary>
        /// Starts at 11 and is raised before each brain animation, so taps play indices 12, 13, 14
        /// and 15, and the fourth tap completes the chainsaw step.
        /// </summary>
        private int brainAnimIndex = 11;
        /// <summary>
        /// Lets OnScalpelChoose act only on its first call.
        /// </summary>
        private bool isChoosed;
        
        private CollisionTriggerTool chainsawTool;
        
        /// <summary>
        /// The callback runs only after the story ends and the 1.2 s ZoomOut completes; the looping
        /// pain sound starts right after it.
        /// </summary>
        public void ShowStory(Action callBack)
        {
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing",1f,0);
            startStory.StartStory();
            startStory.OnStoryEnd += () => ZoomOut(() => {
                callBack.Invoke();
                GameRolePainSoundPlayer.Instance.StartLoopPainSound();
            });
            
        }
        /// <summary>
        /// Both paths must exist under the armature: Find returns null otherwise, and the
        /// GetComponent call on it throws.
        /// </summary>
        private void Awake()
        {
            skullnewPos = mainArmature.transform.Find("slots/skull_new/skull_new");
            hairMaskPainter = mainArmature.transform.Find("slots/hair1/shaverTarget").GetComponent<RenderTexturePainter>();
        }
        private void Start()
        {
            ZoomInHead();
        }

        protected override void PreLoadComplete()
        {
            base.PreLoadComplete();
        }
        public void ZoomInBody()
        {
            container.DOScale(1.5f, 0.4f).SetEase(Ease.OutQuart);
            container.DOLocalMove(new Vector3(-0.31f, 2.64f, 0), 0.4f).SetEase(Ease.OutQuart);
        }
        /// <summary>
        /// The container and background tween together over 2 s; the callback is tied only to the
        /// container's move finishing.
        /// </summary>
        public void ZoomInHead(Action callback = null)
        {
            var time = 2f;
            container.DOScale(1.3f, time).SetEase(Ease.OutQuad);
            container.DOLocalMove(new Vector3(0.2f, -0.5f, 0), time).SetEase(Ease.OutQuad).OnComplete(()=>
            {
                callback?.Invoke(); 
            });
            bg.DOScale(1.2f, time).SetEase(Ease.OutQuad);
            bg.DOLocalMove(new Vector3(0.2f, 0.5f, 0), time).SetEase(Ease.OutQuad);
        }
        public void ZoomOut(Action callback = null)
        {
            var time = 1.2f;
            container.DOScale(1f, time).SetEase(Ease.OutQuad);
            container.DOLocalMove(Vector3.zero, time).SetEase(Ease.OutQuad).OnComplete(()=>
            {
                callback?.Invoke();
            });
            bg.DOScale(1f, time).SetEase(Ease.OutQuad);
            bg.DOLocalMove(Vector3.zero, time).SetEase(Ease.OutQuad);
        }

        void ShowMainArmature()
        {
        }
        
        /// <summary>
        /// Clears the painted hair mask, sends the shaver back and reports completion against the
        /// painter's transform.
        /// </summary>
        public void ShaverFinishEvent(ScribbleCleanTool tool)
        {
            hairMaskPainter.ClearCanvas();
            tool.drager.BackPosition();
            ToolFinished(hairMaskPainter.transform, LevelPageManager.Instance, tool);
        }
        
        /// <summary>
        /// Needle: the tool slides onto the target, then the player taps it five times. Each tap
        /// plays the next armature animation, 1 to 5, with touch disabled while it plays. After
        /// animation 5 the tool is returned and finished. Dragging is re-enabled only if the tool
        /// still has targets left.
        /// </summary>
        public void OnTool1Needlelv3Hover(CollisionTriggerTool tool)
        {
            var currentTarget = tool.currentCollider.transform;
            currentTarget.Find("HandUITip").gameObject.SetActive(false);
            tool.SetDragEnable(false);
            var arm = tool.GetComponentInChildren<Armature>();
            // Local counter captured by the listener, separate from brainAnimIndex, used by the
            // brain taps.
            var animIndex = 0;
            // Offset from the tool's trigger point to the target. Moving the tool relatively by
            // it, as a Vector2 that drops z, lines the trigger point up with the target. For
            // example, target (3,1) and trigger (2,0) move the tool by (1,1).
            var dist = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;
            var touchTool = tool.GetComponentInChildren<TouchTool>();
            // The listener of an earlier target goes first.
            touchTool.OnTouchDown.RemoveAllListeners();
            touchTool.OnTouchDown.AddListener(()=>
            {
                touchTool.SetTouchEnable(false);
                LevelPageManager.Instance.uiController.HideHandClickTip();
                animIndex += 1;
                AudioManager.Instance.PlaySoundEffect("inject",1,0);
                arm.PlayAnimationByIndex(animIndex, () =>
                {
                    if (animIndex == 5)
                    {
                        if (tool.targetColliderCount != 0)
                        {
                            tool.SetDragEnable(true);
                        }
                        tool.drager.BackPosition();
                        ToolFinished(currentTarget, LevelPageManager.Instance, tool);
                    }
                    else
                    {
                        touchTool.SetTouchEnable(true);
                    }
                });
            });
            tool.transform.DOMove((Vector2)dist, 0.3f).OnComplete(()=>
            {
                touchTool.SetTouchEnable(true);
                LevelPageManager.Instance.uiController.ShowHandClickTip(touchTool.transform.position);
            }).SetRelative();
        }
        
        /// <summary>
        /// The first callback reports completion against skullnewPos. The second plays the paint
        /// sound, and HandleSlotColorChange decides when it fires.
        /// </summary>
        public void OnTool2MarkpenLv3Hover(CollisionTriggerTool tool)
        {
            CommonToolLogicManager.Instance.HandleSlotColorChange(tool, Color.white, () =>
            {
                ToolFinished(skullnewPos, LevelPageManager.Instance, tool);
            }, () =>
            {
                AudioManager.Instance.PlaySoundEffect("marker_paint",1,0);
            });
        }
        
        /// <summary>
        /// Stores the tool in scalpelTool; OnChangeScalpel and OnScalpelChoose dereference it, so
        /// this hover has to happen before they are called.
        /// </summary>
        public void OnTool3Scalpel1v3Hover(CollisionTriggerTool tool)
        {
            var currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            scalpelTool = tool;
            CommonToolLogicManager.Instance.HandleSlotColorChange(tool, Color.white, () =>
            {
                ToolFinished(skullnewPos, LevelPageManager.Instance, tool);
                mainArmature.PlayAnimation( "2cute_skin");
            }, () =>
            {
                AudioManager.Instance.PlaySoundEffect("knife_cut",1,0);
            });
        }

        /// <summary>
        /// Copies the chosen button's Icon sprite onto the tool. Each call also adds a handler that
        /// reapplies its sprite after every drag tween. Multicast delegates run in subscription
        /// order, so the last chosen sprite is the one that stays.
        /// </summary>
        public void OnChangeScalpel(GameObject go)
        {
            var spr =  go.transform.Find("Icon").GetComponent<Image>().sprite;
            scalpelTool.transform.Find("Tool").GetComponent<Image>().sprite = spr;
            scalpelTool.GetComponent<Image>().sprite = spr;
            scalpelTool.drager.OnTweenOverAction += (obj) =>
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
            scalpelTool.drager.BackPosition();
            LevelPageManager.Instance.uiController.ShowSecondBar(0);
        }
        
        /// <summary>
        /// ToolFinished is hooked to the drager's tween-over event instead of being called
        /// directly. The visible sequence is a 0.3 s move, a 1 s shake and the skin animation.
        /// After 0.2 s the new skin shows and the tool slides 6 units right over 0.8 s, then its
        /// child is hidden and it goes back.
        /// </summary>
        public void OnTool4Scissorlv3Hover(CollisionTriggerTool tool)
        {
            var currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            tool.drager.OnTweenOverAction += (obj) =>
            {
                ToolFinished(currentTarget, LevelPageManager.Instance, tool);
            };
            tool.SetDragEnable(false);
            var dist = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;
            tool.transform.DOMove((Vector2)dist, 0.3f).OnComplete(() =>
            {
                tool.transform.DOShakeRotation(1f,10f,10,30,true).OnComplete(()=>
                {
                    mainArmature.PlayAnimation("3standby_no_skin",1f);
                    StartCoroutine(DelayCallBack(0.2f, () =>
                    {
                        tool.transform.GetChild(0).Find("slots/newskin").gameObject.SetActive(true);
                        AudioManager.Instance.PlaySoundEffect("remove_skin",1f,0f);
                        tool.transform.DOMoveX(6, 0.8f).SetEase(Ease.InBack).SetRelative().OnComplete(()=>
                        {
                            tool.transform.GetChild(0).gameObject.SetActive(false);
                            tool.drager.BackPosition();
                        });
                    }));
                });
            }).SetRelative();
        }

        /// <summary>
        /// Only the skull cut is reported here, without a tool argument. The chainsaw itself is
        /// finished later in OnBrainTouchEvent through the stored chainsawTool. Enabling the brain
        /// collider is what makes those taps possible.
        /// </summary>
        public void OnTool5Chainsawlv3Hover(CollisionTriggerTool tool)
        {
            chainsawTool = tool;
            CommonToolLogicManager.Instance.HandleSlotColorChange(tool, Color.white, () =>
            {
                ToolFinished(skullnewPos, LevelPageManager.Instance);
                mainArmature.PlayAnimation("4cute_skull",()=>
                {
                    // Hides every slot whose name contains "markline" by setting displayIndex to
                    // -1 once the skull animation ends.
                    foreach (Transform child in mainArmature.transform.Find("slots"))
                    {
                        if (child.name.Contains("markline"))
                        {
                            child.GetComponent<Slot>().displayIndex = -1;
                        }
                    }
                    LevelPageManager.Instance.uiController.ShowHandClickTip(skullnewPos.position);
                },0.5f);
                // brain
                tool.SetDragEnable(false);
                mainArmature.transform.Find("slots/brain/brainTouch").GetComponent<BoxCollider2D>().enabled = true;
            },()=>{},0.3f);
        }

        /// <summary>
        /// Each tap raises brainAnimIndex and blocks touch until its animation ends; for example,
        /// the tap that raises it from 14 to 15 is the last.
        /// </summary>
        public void OnBrainTouchEvent(SpriteTouch touchTool)
        {
            AudioManager.Instance.PlaySoundEffect("tap",1,0);
            touchTool.touchEnable = false;
            brainAnimIndex += 1;
            mainArmature.PlayAnimationByIndex(brainAnimIndex, () =>
                {
                    // On the last animation touch stays disabled, so further taps do nothing.
                    if (brainAnimIndex == 15)
                    {
                        touchTool.touchEnable = false;
                        LevelPageManager.Instance.uiController.HideHandClickTip();
                        //finished
                        chainsawTool.drager.BackPosition();
                        ToolFinished(skullnewPos, LevelPageManager.Instance, chainsawTool);
                    }
                    else
                    {
                        touchTool.touchEnable = true;
                    }
                });
        }
        
        /// <summary>
        /// Completion here uses SetToolDone on the tool's object rather than ToolFinished.
        /// </summary>
        public void OnTool6Vampirelv3Hover(CollisionTriggerTool tool)
        {
            CommonToolLogicManager.Instance.HandleErase(tool,LevelPageManager.Instance,()=>
            {
                SetToolDone(tool.gameObject);
            }, 0.01f);
        }
        
        public void OnTool7Electrodelv3Hover(CollisionTriggerTool tool)
        {
            CommonToolLogicManager.Instance.HandleErase(tool, LevelPageManager.Instance, () =>
            {
                mainArmature.PlayAnimation("9standby_no_skull",0.5f);
                SetToolDone(tool.gameObject);
            }, 0.01f);
        }
        
        /// <summary>
        /// All steps run immediately: the tool is marked done and sent back without waiting for the
        /// 10standby_newskull animation.
        /// </summary>
        public void OnTool8Skullnewlv3Hover(CollisionTriggerTool tool)
        {
            tool.SetDragEnable(false);
            var currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            SetToolDone(tool.gameObject);
            AudioManager.Instance.PlaySoundEffect("place",1,0);
            tool.RemoveCurrentCollider(()=>
            {
            });
            mainArmature.PlayAnimation("10standby_newskull",0.5f);
            tool.drager.BackPosition();
        }
        
        
        public void OnTool9ScrewDriverlv3Hover(CollisionTriggerTool tool)
        {
            var currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            tool.SetDragEnable(false);
            // Runs once, on this screw's return; the next screw adds its own.
            Action<UGUIDrag> onBack = null;
            // onBack is declared first and assigned inside the += so the lambda can refer to its
            // own delegate and unsubscribe itself.
            tool.drager.OnTweenOverAction += onBack = (obj) =>
            {
                tool.drager.OnTweenOverAction -= onBack;
                tool.SetDragEnable(true);
                tool.RemoveCurrentCollider(()=>
                {
                    SetToolDone(tool.gameObject);
                    mainArmature.PlayAnimation("1standby",()=>
                    {
                    },0.5f);
                });
            };
            var dist = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;
            tool.transform.DOMove((Vector2)dist, 0.3f).OnComplete(() =>
            {
                var arm = tool.GetComponentInChildren<Armature>();
                AudioManager.Instance.PlaySoundEffect("screws",1,0);
                arm.PlayAnimation("2use",0.5f);
                var tname = currentTarget.name;
                // The last character of the target's name picks the armature animation, so a
                // target ending in 3 plays index 3. Only one digit is read, and a name ending in a
                // non-digit makes int.Parse throw FormatException.
                var tindex = int.Parse(tname.Substring(tname.Length - 1));
                mainArmature.PlayAnimationByIndex(tindex, () =>
                {
                    tool.drager.BackPosition();
                },0.5f);
            }).SetRelative();
        }

        /// <summary>
        /// The seamer's close animation plays at once. Completion returns the tool and reports it,
        /// and the needle sound comes from the second callback.
        /// </summary>
        public void OnTool10Seamerlv3THover(CollisionTriggerTool tool)
        {
            var arm = tool.GetComponentInChildren<Armature>();
            arm.PlayAnimation("2close");
            CommonToolLogicManager.Instance.HandleSlotColorChange(tool, Color.white, () =>
            {
                tool.drager.BackPosition();
                ToolFinished(skullnewPos, LevelPageManager.Instance, tool);
            }, () =>
            {
                AudioManager.Instance.PlaySoundEffect("needle",1,0);
            }, 0.3f);
        }
        
        /// <summary>
        /// The tool returns immediately, but SetToolDone waits for the bandage animation to finish.
        /// </summary>
        public void OnTool11Bandagelv3Hover(CollisionTriggerTool tool)
        {
            tool.SetDragEnable(false);
            var currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            AudioManager.Instance.PlaySoundEffect("bandage",1,0);
            tool.RemoveCurrentCollider(()=>{});
            tool.drager.BackPosition();
            mainArmature.PlayAnimation("17standby_with_bandage",()=>SetToolDone(tool.gameObject), 0.5f);
        }
        /// <summary>
        /// Sent by KillToothBugPopupController when the bug is killed.
        /// </summary>
        public void OnKillToothBugDone()
        {
            // Reports completion against the container, with no tool argument.
            ToolFinished(container, LevelPageManager.Instance);
        }

        protected override void OnAllToolsDone()
        {
            // The plate is hidden and 0.7 s pass before the finish story.
            StartCoroutine(StartFinishStory());
        }

        /// <summary>
        /// The story-end handler is attached just before StartStory, so it is in place for the
        /// story's end.
        /// </summary>
        private IEnumerator StartFinishStory()
        {
            LevelPageManager.Instance.uiController.HidePlate();
            yield return new WaitForSeconds(0.7f);
            finishStory.OnStoryEnd += OnGameDone;
            finishStory.StartStory();
        }

        protected override void OnGameDone()
        {
            base.OnGameDone();
        }
        
    }
}
