/*
 * Runs a surgery level in which each OnToolNHover handler reacts to a dragged tool touching a
 * target collider. The handler moves the tool onto the target with DOTween, plays its animation
 * and sound, then reports progress through ToolFinished or SetToolDone. Shared counters (boneNum,
 * nerveNum, pointIndex) and the isDone flag carry progress for tools that treat several targets
 * across separate calls. ShowArmature reveals the next body layer at a stacking depth. Start zooms
 * into the head, ShowStory plays the start story and zooms out before handing control back, and
 * OnAllToolsDone stops the pain loop and plays the finish story before OnGameDone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

namespace Level1
{
    public class GameViewController : BaseGameViewController
    {
        /// <summary>
        /// Keys for armatureDic, so ShowArmature can pick one of the three armatures by name.
        /// </summary>
        enum armature
        {
            ELISON,
            NECK,
            NERVE,
        }

        /// <summary>
        /// Filled once in Awake, with each key mapped to exactly one armature.
        /// </summary>
        Dictionary<armature, Bone2D.Armature> armatureDic = new Dictionary<armature, Bone2D.Armature>();
        Bone2D.Armature elison;
        Bone2D.Armature neck_inside;
        Bone2D.Armature nerve;
        Transform points;
        Transform seamers;
        /// <summary>
        /// Ointment path targets, kept in the child order of pathPoints and walked front to back by
        /// OintmentMove.
        /// </summary>
        List<Transform> OintmentPoints = new List<Transform>();
        /// <summary>
        /// Stored when the start story ends and invoked once the zoom-out that follows has
        /// finished.
        /// </summary>
        private System.Action _showStoryCallBack;
        /// <summary>
        /// Counts bones taken by the first scissor tool; once it reaches 4, the next return tween
        /// of that tool marks it done.
        /// </summary>
        int boneNum;
        /// <summary>
        /// Stops SetToolDone from running twice, because drag-return handlers build up with each
        /// hover. The scissor and nerve stages share it, and OnTool6NerveHover clears it first.
        /// </summary>
        bool isDone;

        /// <summary>
        /// Lowered by 3 on each ShowArmature call before it is added to z. The first reveal
        /// therefore shifts its armature by -6, the second by -9, and so on, and an armature shown
        /// twice keeps both shifts.
        /// </summary>
        int depth = -3;
        /// <summary>
        /// Joined with the last character of a nerve slot's name, so a slot named ending in 2 maps
        /// to the child blood2.
        /// </summary>
        string bloodPrefix = "blood";
        int nerveNum;
        /// <summary>
        /// Index into OintmentPoints that is never reset, so the ointment path is walked only once
        /// per controller.
        /// </summary>
        int pointIndex;
        int seamorNum;
        [Space]
        public LevelStartStory startStory;
        public LevelFinishStory finishStory;

        /// <summary>
        /// Caches the armatures and anchor transforms by fixed child paths. Every path must exist,
        /// or Find yields null and the following GetComponent call fails.
        /// </summary>
        void Awake()
        {
            elison = transform.Find("Container/elison").GetComponent<Bone2D.Armature>();
            neck_inside = transform.Find("Container/neck_inside").GetComponent<Bone2D.Armature>();
            nerve = transform.Find("Container/nerve").GetComponent<Bone2D.Armature>();
            seamers = transform.Find("Container/elison/slots/body/seamers");

            armatureDic.Add(armature.ELISON, elison);
            armatureDic.Add(armature.NECK, neck_inside);
            armatureDic.Add(armature.NERVE, nerve);

            points = transform.Find("Container/neck_inside/slots/gel/pathPoints");
            // Child order decides the order in which the ointment tool visits the points.
            for (int i = 0; i < points.childCount; i++)
            {
                OintmentPoints.Add(points.GetChild(i));
            }
        }

        void Start()
        {
            ZoomInHead();
        }

        /// <summary>
        /// The callback runs only after the start story ends and the 1.2 s zoom-out completes, and
        /// the looping pain sound starts at that point. Each call to ShowStory adds one more
        /// OnStoryEnd handler.
        /// </summary>
        public void ShowStory(System.Action callBack)
        {
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
            startStory.StartStory();
            startStory.OnStoryEnd += (() =>
            {
                _showStoryCallBack = callBack;
                ZoomOut(() =>
                {
                    _showStoryCallBack();
                    GameRolePainSoundPlayer.Instance.StartLoopPainSound();
                });
            });
        }

        protected override void PreLoadComplete()
        {
            base.PreLoadComplete();
        }

        /// <summary>
        /// Unlike the other zooms, this one leaves bg untouched and eases scale and position with
        /// different curves over 0.4 s.
        /// </summary>
        public void ZoomInBody()
        {
            Vector3 pos = new Vector3(-0.31f, 2.64f, 0);
            float duration = 0.4f;
            Ease ease = Ease.OutSine;
            container.DOScale(1.5f, duration).SetEase(Ease.OutQuart);
            container.DOLocalMove(pos, duration).SetEase(ease);
        }

        /// <summary>
        /// Container and bg tween together over 2 s, and the callback hangs only on the container
        /// move, so it fires once the container has arrived.
        /// </summary>
        public void ZoomInHead(System.Action callback = null)
        {
            Vector3 pos = new Vector3(0.2f, -0.5f, 0);
            float duration = 2;
            Ease ease = Ease.OutQuad;
            container.DOScale(1.3f, duration).SetEase(ease);
            container.DOLocalMove(pos, duration).SetEase(ease).OnComplete(() => { if (callback != null) callback(); });

            bg.DOScale(1.2f, duration).SetEase(ease);
            bg.DOLocalMove(new Vector3(0.2f, 0.5f), duration).SetEase(ease);
        }

        /// <summary>
        /// Returns container and bg to scale 1 at the origin over 1.2 s, the inverse of the head
        /// zoom.
        /// </summary>
        public void ZoomOut(System.Action callback = null)
        {
            float duration = 1.2f;
            Ease ease = Ease.OutQuad;
            container.DOScale(1, duration).SetEase(ease);
            container.DOLocalMove(Vector3.zero, duration).SetEase(ease).OnComplete(() => { if (callback != null) callback(); });

            bg.DOScale(1, duration).SetEase(ease);
            bg.DOLocalMove(Vector3.zero, duration).SetEase(ease);
        }

        /// <summary>
        /// depth changes at call time, not when the delayed body runs, so call order sets the z
        /// offset even when delays differ. The matching armature is scaled from zero to one over
        /// 0.5 s, so it pops in.
        /// </summary>
        void ShowArmature(armature targetArmature, float delay = 0, float delta = 0.5f)
        {
            depth -= 3;
            StartCoroutine(DelayCallBack(delay, () =>
            {
                foreach (armature item in armatureDic.Keys)
                {
                    if (item.Equals(targetArmature))
                    {
                        armatureDic[item].transform.localPosition += new Vector3(0, 0, depth);
                        armatureDic[item].transform.localScale = Vector3.zero;
                        armatureDic[item].transform.DOScale(Vector3.one, 0.5f);
                    }
                }
            }));
        }

        /// <summary>
        /// Hides the target's arrow and leaves the display work to the shared handler, which marks
        /// the tool done when it finishes.
        /// </summary>
        public void OnTool1SwabsHover(CollisionTriggerTool tool)
        {
            Transform target = tool.currentCollider.transform;
            target.Find("Arrow").gameObject.SetActive(false);

            CommonToolLogicManager.Instance.HandleDisplaySlot(tool, LevelPageManager.Instance,
                () => { SetToolDone(tool.gameObject); }, 0.01f);
        }

        public void OnTool2VampireHover(CollisionTriggerTool tool)
        {
            CommonToolLogicManager.Instance.HandleErase(tool, LevelPageManager.Instance,
                () => { SetToolDone(tool.gameObject); }, 0.005f);
        }

        /// <summary>
        /// Tool steps: the tool glides onto the target, each tap plays the next animation (indices
        /// 1 to 5), and the fifth step completes the target and reveals the neck.
        /// </summary>
        public void OnTool3NeedleHover(CollisionTriggerTool tool)
        {
            Transform currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            tool.SetDragEnable(false);
            Bone2D.Armature arm = tool.GetComponentInChildren<Bone2D.Armature>();
            int animIndex = 0;
            // Offset from the tool's trigger point to the target; a relative move by it lands the
            // trigger point on the collider.
            Vector3 pos = (tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position);
            TouchTool touchTool = tool.GetComponentInChildren<TouchTool>();
            // Each tap advances one animation step; taps stay disabled while a step plays, so fast
            // tapping cannot skip any step. The listener of an earlier target goes first.
            touchTool.OnTouchDown.RemoveAllListeners();
            touchTool.OnTouchDown.AddListener(() =>
            {
                touchTool.SetTouchEnable(false);
                LevelPageManager.Instance.uiController.HideHandClickTip();
                // animIndex is local and captured per hover, so every target starts again from
                // step 0.
                animIndex++;
                AudioManager.Instance.PlaySoundEffect("inject");
                arm.PlayAnimationByIndex(animIndex, () =>
                {
                    if (animIndex == 5)
                    {
                        // Dragging comes back only while the tool still has targets left; after
                        // its last target the tool stays fixed.
                        if (tool.targetColliderCount != 0)
                        {
                            tool.SetDragEnable(true);
                        }

                        tool.drager.BackPosition();
                        ToolFinished(currentTarget, LevelPageManager.Instance, tool);
                        StartCoroutine(DelayCallBack(1.2f, () =>
                        {
                            ShowArmature(armature.NECK);
                        }));
                    }
                    else
                    {
                        touchTool.SetTouchEnable(true);
                    }
                });
            });
            // Taps are switched on only after the tool arrives, so no animation step can start
            // mid-move.
            tool.transform.DOMove((Vector2)pos, 0.3f).SetRelative().OnComplete(() =>
            {
                touchTool.SetTouchEnable(true);
                LevelPageManager.Instance.uiController.ShowHandClickTip(touchTool.transform.position);
            });
        }



        /// <summary>
        /// Each hover grips one bone: the tool moves in, shakes for 1 s, swaps the scene bone for a
        /// copy in its own image, then slides 6 units right and returns.
        /// </summary>
        public void OnTool4Scissor1Hover(CollisionTriggerTool tool)
        {
            tool.SetDragEnable(false);
            Transform currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            // A new handler is added on every hover, so after several bones several handlers run
            // on each return, and isDone keeps SetToolDone to a single call.
            tool.drager.OnTweenOverAction += ((UGUIDrag obj) =>
            {
                tool.SetDragEnable(true);
                if (boneNum >= 4 && !isDone)
                {
                    SetToolDone(tool.gameObject);
                    isDone = true;
                }
            });

            Image boneImage = tool.transform.GetChild(0).Find("bone").GetComponent<Image>();
            Vector3 gotoPos = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;
            tool.transform.DOMove((Vector2)gotoPos, 0.3f).SetRelative().OnComplete(() =>
            {
                tool.SetDragEnable(false);
                tool.transform.DOShakeRotation(1, 8, 8, 30).OnComplete(() =>
                {
                    // The bone is the first child of the target's parent. It is hidden in the
                    // scene and its sprite is copied into the tool's image, so the tool appears to
                    // carry it.
                    Transform curBone = currentTarget.parent.GetChild(0);
                    curBone.gameObject.SetActive(false);
                    boneImage.gameObject.SetActive(true);
                    AudioManager.Instance.PlaySoundEffect("tweezer");

                    StartCoroutine(DelayCallBack(0.8f, () =>
                    {
                        ToolFinished(curBone, LevelPageManager.Instance);
                    }));

                    boneImage.sprite = curBone.GetComponent<SpriteRenderer>().sprite;
                    boneImage.SetNativeSize();
                    // Removing the collider stops the same bone from being taken twice; the 0.8 s
                    // delayed ToolFinished still refers to curBone.
                    tool.RemoveCurrentCollider(() => { });
                    boneNum++;
                    tool.transform.DOMoveX(6.0f, 0.8f).SetRelative().SetEase(Ease.InBack).OnComplete(() =>
                    {
                        boneImage.gameObject.SetActive(false);
                        tool.transform.GetChild(0).gameObject.SetActive(false);
                        tool.drager.BackPosition();
                    });
                });

            });
        }

        /// <summary>
        /// After the tool reaches its target, the neck grows to 1.5 scale over 1 s, and the nerve
        /// armature is revealed only when that finishes.
        /// </summary>
        public void OnTool5MagnifyHover(CollisionTriggerTool tool)
        {
            CommonToolLogicManager.Instance.HandleMoveToTarget(tool, LevelPageManager.Instance,
                () =>
                {
                    AudioManager.Instance.PlaySoundEffect("spreader");

                    neck_inside.transform.DOScale(Vector3.one * 1.5f, 1.0f).OnComplete(() =>
                    {
                        ShowArmature(armature.NERVE);
                        tool.drager.BackPosition();
                        SetToolDone(tool.gameObject);
                    });

                });
        }

        public void OnTool6NerveHover(CollisionTriggerTool tool)
        {
            Transform currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            // Clears the flag left set by the scissor stage, so the nerve stage can mark its own
            // tool done.
            isDone = false;
            // The parent name must be non-empty, since Substring with start Length - 1 fails on an
            // empty name.
            string nerveSuffix = currentTarget.parent.name.Substring(currentTarget.parent.name.Length - 1);
            Transform blood = nerve.transform.GetChild(1).Find(bloodPrefix + nerveSuffix).GetChild(0);
            // Each blood drop grows after a random 1 to 2.7 s delay, so drops from successive
            // nerves appear staggered.
            blood.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack).SetDelay(UnityEngine.Random.Range(1f, 2.7f));

            Bone2D.Armature arm = tool.GetComponentInChildren<Bone2D.Armature>();
            tool.SetDragEnable(false);
            tool.drager.OnTweenOverAction += ((UGUIDrag obj) =>
            {
                tool.SetDragEnable(true);

                if (nerveNum >= 4 && !isDone)
                {
                    SetToolDone(tool.gameObject);
                    isDone = true;
                }
            });
            Vector3 induceDot = currentTarget.position - tool.drager.triggerPos.transform.position;

            // Two legs: move to the nerve start, play 2use, then travel to the third child of the
            // slot while the slot tints to white over 1.5 s, and finish with 4after_use.
            tool.transform.DOMove((Vector2)induceDot, 1).SetRelative()
                .OnComplete(() =>
                {
                    arm.PlayAnimation("2use", () =>
                    {
                        Vector3 dis = currentTarget.parent.GetChild(2).position - tool.drager.triggerPos.transform.position;
                        Bone2D.Slot targetSlot = currentTarget.parent.GetComponent<Bone2D.Slot>();
                        DOTween.To(() => { return targetSlot.color; },
                            c => targetSlot.color = c, Color.white, 1.5f);
                        AudioManager.Instance.PlaySoundEffect("nerves");
                        tool.transform.DOMove((Vector2)dis, 1).SetRelative()
                            .OnComplete(() =>
                            {
                                arm.PlayAnimation("4after_use", () =>
                                {
                                    tool.drager.BackPosition();
                                    // The count grows only after the full pass; the done check
                                    // reads it later in the drag-return handler, at a threshold of
                                    // 4 nerves.
                                    nerveNum++;
                                    tool.RemoveCurrentCollider(() => { });
                                }, 0.5f);
                            });
                    }, 0.5f);
                });
        }

        /// <summary>
        /// Completing the erase marks the tool done and reveals the neck armature again, with a
        /// further depth shift.
        /// </summary>
        public void OnTool7SwabHover(CollisionTriggerTool tool)
        {
            CommonToolLogicManager.Instance.HandleErase(tool, LevelPageManager.Instance,
                () =>
                {
                    SetToolDone(tool.gameObject);
                    ShowArmature(armature.NECK);
                }, 0.01f);
        }

        public void OnTool8OintmentHover(CollisionTriggerTool tool)
        {
            Transform target = tool.currentCollider.transform;
            target.Find("Arrow").gameObject.SetActive(false);
            Transform mask = target.parent.Find("Mask");
            Bone2D.Armature arm = tool.GetComponentInChildren<Bone2D.Armature>();
            tool.SetDragEnable(false);

            Vector3 induceDot = (target.position - tool.drager.triggerPos.transform.position);
            tool.transform.DOMove((Vector2)induceDot, 0.3f).SetRelative().OnComplete(() =>
            {
                arm.PlayAnimation("3use");
                AudioManager.Instance.PlaySoundEffect("squeezecream");
                // The path walk and the mask animation run side by side. The mask drops 1.5 units
                // from 0.5 s, and from 1.7 s it moves right by 0.6 over 0.5 s and then a further
                // 0.6 over 3.5 s.
                StartCoroutine(OintmentMove(tool));
                StartCoroutine(DelayCallBack(0.5f, () =>
                {
                    mask.transform.DOMoveY(-1.5f, 1.5f).SetRelative();
                    StartCoroutine(DelayCallBack(1.2f, () =>
                    {
                        mask.transform.DOMoveX(0.6f, 0.5f).SetRelative().OnComplete(() =>
                        {
                            mask.transform.DOMoveX(0.6f, 3.5f).SetRelative();
                        });
                    }));
                }));
            });
        }


        /// <summary>
        /// Walks one point per 0.5 s tween and restarts itself from each OnComplete; the coroutine
        /// body ends at once and only schedules tweens. With four points the walk takes 2 s, and
        /// with none it finishes immediately.
        /// </summary>
        IEnumerator OintmentMove(CollisionTriggerTool tool)
        {
            if (pointIndex < OintmentPoints.Count)
            {
                Vector3 movePos = (OintmentPoints[pointIndex].position - tool.drager.triggerPos.transform.position);
                tool.transform.DOMove((Vector2)movePos, 0.5f).SetRelative().OnComplete(() =>
                {
                    pointIndex++;
                    StartCoroutine(OintmentMove(tool));
                });
            }
            else
            {
                tool.drager.BackPosition();
                // Completion uses the tool's current collider at the moment the walk ends, not the
                // one it had at hover time.
                ToolFinished(tool.currentCollider.transform, LevelPageManager.Instance, tool);
            }
            yield break;
        }


        public void OnTool9Scissor2Hover(CollisionTriggerTool tool)
        {
            Transform target = tool.currentCollider.transform;
            target.Find("Arrow").gameObject.SetActive(false);
            tool.SetDragEnable(false);
            Vector3 gotoPos = target.position - tool.drager.triggerPos.transform.position;
            tool.transform.DOMove((Vector2)gotoPos, 0.3f).SetRelative().OnComplete(() =>
            {
                AudioManager.Instance.PlaySoundEffect("put");

                tool.GetComponentInChildren<Bone2D.Armature>().PlayAnimation("2open");
                Transform sb = tool.transform.GetChild(0).GetChild(0);
                // The bone to cut is the first child of the target's parent, and its slot fades to
                // white over 0.5 s.
                Transform targetBone = tool.currentCollider.transform.parent.GetChild(0);
                DOTween.To(() => { return targetBone.parent.GetComponent<Bone2D.Slot>().color; },
                    c => targetBone.parent.GetComponent<Bone2D.Slot>().color = c, Color.white, 0.5f);

                sb.transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InBack).OnComplete(() =>
                {
                    tool.drager.BackPosition();
                    // A relative turn of 718 degrees, two degrees short of two full turns, with
                    // OutBack overshoot.
                    targetBone.DOLocalRotate(new Vector3(0, 0, 718), 1)
                        .SetEase(Ease.OutBack).SetRelative().OnComplete(() =>
                        {
                            SetToolDone(tool.gameObject);
                            // ELISON is revealed 1.5 s after this tool is marked done.
                            StartCoroutine(DelayCallBack(1.5f, () =>
                            {
                                ShowArmature(armature.ELISON);
                            }));
                        });
                });
            });
        }

        /// <summary>
        /// The close animation plays as soon as the tool hovers. The first callback fires when the
        /// colour change to white completes and finishes the seamers; the second plays the needle
        /// sound.
        /// </summary>
        public void OnTool10SeamerTHover(CollisionTriggerTool tool)
        {
            tool.GetComponentInChildren<Bone2D.Armature>().PlayAnimation("2close");
            CommonToolLogicManager.Instance.HandleSpriteRenderColorChange(tool, Color.white,
              () =>
              {
                  tool.drager.BackPosition();
                  ToolFinished(seamers, LevelPageManager.Instance, tool);
              }, () =>
              {
                  AudioManager.Instance.PlaySoundEffect("needle");
              }
                );
        }

        /// <summary>
        /// Seamers are hidden at once. The bandage slot tints to white over 0.3 s, then the stage
        /// finishes, and the tool is marked done 1.3 s later.
        /// </summary>
        public void OnTool11BigbandHover(CollisionTriggerTool tool)
        {
            tool.SetDragEnable(false);
            seamers.gameObject.SetActive(false);
            Bone2D.Slot bandageSlot = tool.currentCollider.transform.parent.GetComponent<Bone2D.Slot>();

            DOTween.To(() => { return bandageSlot.color; },
                c => bandageSlot.color = c, Color.white, 0.3f)
                .OnComplete(() =>
                {
                    tool.drager.BackPosition();
                    ToolFinished(seamers, LevelPageManager.Instance);
                    StartCoroutine(DelayCallBack(1.3f, () =>
                    {
                        SetToolDone(tool.gameObject);
                    }));
                });
        }

        /// <summary>
        /// Stops the looping pain sound started in ShowStory before the closing sequence runs.
        /// </summary>
        protected override void OnAllToolsDone()
        {
            GameRolePainSoundPlayer.Instance.StopLoopPainSound();

            StartCoroutine(StartFinishStory());
        }

        IEnumerator StartFinishStory()
        {
            LevelPageManager.Instance.uiController.HidePlate();
            // This pause gives the hidden plate time to finish closing before the finish story
            // starts.
            yield return new WaitForSeconds(0.7f);
            // The handler is subscribed before StartStory, so a story that ends during its own
            // start still reaches OnGameDone.
            finishStory.OnStoryEnd += OnGameDone;
            finishStory.StartStory();
        }

        protected override void OnGameDone()
        {
            base.OnGameDone();
        }
    }
}
