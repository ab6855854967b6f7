/*
 * Plays a level's opening story as a queue of timeline entries filled by the base class. Each
 * StartDialogue run takes the first entry and its direction, shows the role animation that carries
 * the entry's animation name, plays its sound effects and an optional voice with subtitle. Entries
 * that name an interaction hide that object when data is read and reveal it with a hand tip once
 * the role animation ends; clicking it runs StartDialogue for the next entry. With the queue empty
 * StartDialogue calls SkipAll, and OnStoryFinish hides the tip and destroys this object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using DG.Tweening;

using Bone2D;

using Spine;
using Spine.Unity;

namespace Level2
{
    public class LevelStartStory : LevelStoryBase
    {
        private List<Bone2D.Armature> _armatures = new List<Bone2D.Armature>();
        private List<SkeletonAnimation> _skAnimations = new List<SkeletonAnimation>();

        /// <summary>
        /// Interaction name to its object, filled in ReadData and read when an animation ends; two
        /// entries naming the same interaction make Add throw.
        /// </summary>
        private Dictionary<string, GameObject> _interactionGo = new Dictionary<string, GameObject>();

        /// <summary>
        /// Each role's scale as first seen, keyed by object name, so a role zeroed while another
        /// plays can be restored; roles sharing a name share one entry.
        /// </summary>
        private Dictionary<string, Vector3> _armaturesScale = new Dictionary<string, Vector3>();

        [HideInInspector]
        public Bone2D.Armature mainArmature;

        private void Awake()
        {
            // The first Armature found under this object, itself included.
            mainArmature = transform.GetComponentInChildren<Armature>();
            _armatures = transform.GetComponentsInChildren<Armature>().ToList();
            _skAnimations = transform.GetComponentsInChildren<SkeletonAnimation>().ToList();
        }

        protected override void Start()
        {
            base.Start();
        }

        public override void StartStory()
        {
            base.StartStory();

            // The first entry starts 0.2 s after the base story starts.
            StartCoroutine(DelayCall(0.2f, StartAnimation));
        }

        protected override void ReadData()
        {
            base.ReadData();

            foreach (var item in _datas)
            {
                // An interaction object is looked up by name in the scene; a missing one is
                // created under this story with a trigger collider and touch, and stands in for it.
                if (item.interaction != string.Empty)
                {
                    GameObject go = GameObject.Find(item.interaction);

                    if (go == null)
                    {
                        Debug.LogError("缺少交互对象: " + item.interaction);
                        Debug.LogError("已经创建好，编辑器状态下复制保存即可！ ");

                        GameObject placeholder = new GameObject();
                        placeholder.transform.SetParent(transform);
                        placeholder.name = item.interaction;
                        placeholder.transform.localScale = Vector3.one;
                        CircleCollider2D c = placeholder.AddComponent<CircleCollider2D>();
                        c.isTrigger = true;
                        SpriteTouch touch = placeholder.AddComponent<SpriteTouch>();
                        touch.layerMask = 1;
                        _interactionGo.Add(item.interaction, placeholder);
                        // Kept hidden until the role animation of its entry finishes.
                        placeholder.SetActive(false);
                        touch.onClick.AddListener(delegate { OnInteraction(touch);});
                    }
                    else
                    {
                        _interactionGo.Add(item.interaction, go.gameObject);
                        // A found object is hidden the same way, but is wired to OnInteraction
                        // only if it carries a SpriteTouch.
                        go.SetActive(false);



                        SpriteTouch touch = go.GetComponent<SpriteTouch>();

                        if (touch !=null)
                            touch.onClick.AddListener(delegate { OnInteraction(touch);});
                    }
                }
            }


            Debug.Log("Data Readed!");
        }

        private void OnInteraction(SpriteTouch touch)
        {
            AudioManager.Instance.PlaySoundEffect("UI/button");
            // Removing the listeners and hiding the object means one click starts exactly one
            // dialogue.
            touch.onClick.RemoveAllListeners();
            touch.gameObject.SetActive(false);

            LevelPageManager.Instance.uiController.HideHandClickTip();
          
            StartCoroutine(StartDialogue());
        }

        private void StartAnimation()
        {
            ShowArmature();
        }

        private void ShowArmature()
        {
            StartCoroutine(StartDialogue());
        }

        protected override IEnumerator StartDialogue()
        {
            // An empty queue ends the story instead of playing anything.
            if (_datas.Count == 0)
            {
                SkipAll();
                yield break;
            }

            yield return new WaitForSeconds(0.3f);

            // _datas and _direction are consumed in step, so they must hold one item each per
            // entry.
            var data = _datas[0];
            _datas.RemoveAt(0);
            // Any side but left counts as true.
            bool dir = _direction[0] != SoundTimeLinePlayer.SoundDir.left;
            _direction.RemoveAt(0);

            CheckRoleAnimation(data);

            // Sound effects play on their own delays and do not hold up the coroutine.
            foreach (var item in data.soundEffects)
            {
                AudioHelper.Instance.PlaySoundEffect(item.path, 1, item.delay);
            }

            float time = 0f;

            // A voice without text plays with its delay and leaves time at 0; with text the
            // coroutine first waits the delay, then the call returns a duration and its callback
            // either shows the next subtitle or hides it while an interaction is pending.
            if (data.filePath != string.Empty)
            {
                if (data.text == string.Empty)
                {
                    AudioHelper.Instance.PlaySoundEffect(data.filePath, 1, data.delay);
                }
                else
                {
                    if (data.delay > 0f)
                    {
                        yield return new WaitForSeconds(data.delay);
                    }

                    time = AudioHelper.Instance.PlaySoundEffectWithText(data.filePath, data.text, dir, delegate
                    {
                        if (data.interaction == string.Empty)
                        {
                            bottomText.ShowNext();
                        }
                        else
                        {
                            bottomText.HideText();
                        }
                    });
                }
            }


            // For example a voice returning 2.4 keeps the coroutine alive 2.9 s; with no text
            // voice it lasts 0.5 s.
            yield return new WaitForSeconds(time + 0.5f);
        }

        #region 角色动画
        public event Action<Armature, string> OnArmatureAnimationCallBack1;
        public event Action<SkeletonAnimation, string> OnArmatureAnimationCallBack;
        private void CheckRoleAnimation(SoundTimeLinePlayer.TimeLineData data)
        {
            // Per armature, each name before the match sets scale to zero and the match restores
            // the saved scale, so a role lacking the animation ends hidden and the matching one
            // shows; a role with no animations is left untouched.
            foreach (var arm in _armatures)
            {
                foreach (var anim in arm.anims)
                {
                    if (!_armaturesScale.ContainsKey(arm.name))
                    {
                        _armaturesScale.Add(arm.name, arm.transform.localScale);
                    }

                    if (anim == data.animation)
                    {
                        arm.gameObject.SetActive(true);

                        arm.transform.localScale = _armaturesScale[arm.name];

                        if (OnArmatureAnimationCallBack1 != null)
                        {
                            OnArmatureAnimationCallBack1(arm, anim);
                        }                           

                        // When the animation ends, an optional end animation plays and a hidden
                        // interaction object is shown with the hand tip.
                        arm.PlayAnimation(data.animation, delegate
                        {
                            if (data.endAnimation != string.Empty)
                            {
                                arm.PlayAnimation(data.endAnimation);
                            }

                            if (data.interaction != string.Empty)
                            {
                                var go = _interactionGo[data.interaction];

                                if (!go.activeSelf)
                                {
                                    go.SetActive(true);
                                    LevelPageManager.Instance.uiController.ShowHandClickTip(go.transform.position);
                                }             
                            }
                        });
                        break;
                    }

                    arm.transform.localScale = Vector3.zero;
                }
            }

            // Spine roles follow the same pattern, but the end is timed by a delay of the
            // animation's duration, and the tip comes from the game page's UI controller rather
            // than the level page's.
            foreach (var skArm in _skAnimations)
            {
                
                foreach (var anim in skArm.skeleton.Data.Animations)
                {
                    if (!_armaturesScale.ContainsKey(skArm.name))
                    {
                        _armaturesScale.Add(skArm.name, skArm.transform.localScale);
                    }

                    if (anim.name == data.animation)
                    {                      
                        skArm.gameObject.SetActive(true);

                        skArm.transform.localScale = _armaturesScale[skArm.name];

                        if (OnArmatureAnimationCallBack != null)
                        {
                           
                            OnArmatureAnimationCallBack(skArm, anim.name);
                        }


                        // Resetting the pose and clearing tracks makes the new clip start clean on
                        // track 0, played once without looping.
                        skArm.skeleton.SetToSetupPose();
                        skArm.AnimationState.ClearTracks();


                        skArm.state.SetAnimation(0, data.animation, false);

                        StartCoroutine(DelayCall(anim.Duration, delegate
                        {
                            if (data.endAnimation != string.Empty)
                            {
                                skArm.state.SetAnimation(0, data.endAnimation, false);
                            }

                            if (data.interaction != string.Empty)
                            {
                                var go = _interactionGo[data.interaction];
                                if (!go.activeSelf)
                                {
                                    go.SetActive(true);

                                    GamePageManager.gamePageInstance.baseGameUIController.ShowHandClickTip(go.transform.position);
                                }
                            }
                        }));
                        break;
                    }

                    skArm.transform.localScale = Vector3.zero;
                   
                }

                             
            }

            string role = data.role;

            // An empty role keeps the current subtitle head icon.
            if (role != string.Empty)
            {
                bottomText.headIcon.sprite = headIconSprites[role];
            }
        }
        #endregion

        public override void Skip()
        {
            base.Skip();
        }

        public override void SkipAll()
        {
            base.SkipAll();
        }

        protected override void OnStoryFinish()
        {
            // The tip is hidden before finishing, since this object and its interactions are
            // destroyed next.
            LevelPageManager.Instance.uiController.HideHandClickTip();
                      
            base.OnStoryFinish();
            Destroy(gameObject);
        }
    }
}
