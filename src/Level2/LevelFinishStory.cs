/*
 * Drives the closing story as a queue of timeline entries. ReadData prepares and hides one
 * clickable object per interaction name. Each StartDialogue call takes the next entry, shows the
 * armature that owns its animation, and plays its sounds and narrated text. When an entry's
 * animation ends, its interaction object and a hand hint appear, and clicking the object starts
 * the next entry. When the queue is empty the whole story is skipped to its end.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bone2D;
using UnityEngine;

namespace Level2
{
    public class LevelFinishStory : LevelStoryBase
    {
        [HideInInspector]
        public Armature mainArmature;

        private List<Armature> _armatures = new List<Armature>();
        private readonly Dictionary<string, GameObject> _interactionGo = new Dictionary<string, GameObject>();
        /// <summary>
        /// Each armature's local scale the first time CheckRoleAnimation sees it. It is used to
        /// restore armatures that were hidden by zero scale.
        /// </summary>
        private readonly Dictionary<string, Vector3> _armaturesScale = new Dictionary<string, Vector3>();

        private void Awake()
        {
            // GetComponentInChildren also checks this object. Both lookups skip inactive children,
            // so armatures that are inactive at Awake are not collected.
            mainArmature = transform.GetComponentInChildren<Armature>();
            _armatures = transform.GetComponentsInChildren<Armature>().ToList();
        }


        protected override void Start()
        {
            base.Start();
        }

        public override void StartStory()
        {
            base.StartStory();
            // Waits 0.2 s after the base setup before the first entry plays.
            StartCoroutine(DelayCall(0.2f, StartAnimation));
        }

        protected override void ReadData()
        {
            base.ReadData();
            foreach (var timeLineData in _datas)
            {
                // Entries with an interaction name need a matching scene object; missing ones get
                // a placeholder with a trigger collider and SpriteTouch, registered in their place.
                if (timeLineData.interaction != string.Empty)
                {
                    var go = GameObject.Find(timeLineData.interaction);
                    if (go == null)
                    {
                        Debug.LogError("缺少交互对象: " + timeLineData.interaction);
                        Debug.LogError("已经创建好，编辑器状态下复制保存即可！ ");
                        var placeholder = new GameObject();
                        placeholder.transform.SetParent(transform);
                        placeholder.name = timeLineData.interaction;
                        placeholder.transform.localScale = Vector3.one;
                        var c2D = placeholder.AddComponent<CircleCollider2D>();
                        c2D.isTrigger = true;
                        var newTouch = placeholder.AddComponent<SpriteTouch>();
                        newTouch.layerMask = 1;
                        go = placeholder;
                    }

                    // Dictionary.Add throws if two entries share an interaction name. The object
                    // stays hidden until CheckRoleAnimation reveals it.
                    _interactionGo.Add(timeLineData.interaction, go.gameObject);
                    go.SetActive(false);

                    var touch = go.GetComponent<SpriteTouch>();
                    if (touch != null)
                    {
                        touch.onClick.AddListener(() =>
                        {
                            OnInteraction(touch);
                        });
                    }
                }
            }

        
            Debug.Log("Data Readed!");
        }

        private void OnInteraction(SpriteTouch touch)
        {
            AudioManager.Instance.PlaySoundEffect("UI/button");
            // Listeners are removed first so one object can advance the story only once.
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
            // An empty queue means there is nothing left to play, so SkipAll finishes the story.
            if (_datas.Count == 0)
            {
                SkipAll();
                yield break;
            }

            yield return new WaitForSeconds(0.3f);
            var data = _datas[0];
            _datas.RemoveAt(0);
            // _datas and _direction are consumed in lockstep from the front, so they must stay the
            // same length. dir is true for every direction except left.
            var dir = _direction[0] != SoundTimeLinePlayer.SoundDir.left;
            _direction.RemoveAt(0);
            CheckRoleAnimation(data);

            foreach (var soundEffect in data.soundEffects)
            {
                AudioHelper.Instance.PlaySoundEffect(soundEffect.path, 1, soundEffect.delay);
            }

            float time = 0f;
            // Audio with no text plays with its own delay and leaves time at 0. Text audio waits
            // the delay first, then uses the duration the helper returns.
            if (data.filePath != string.Empty)
            {
                if (data.text == string.Empty)
                {
                    AudioHelper.Instance.PlaySoundEffect(data.filePath, 1, data.delay);
                }
                else
                {
                    if (data.delay > 0)
                    {
                        yield return new WaitForSeconds(data.delay);
                    }

                    time = AudioHelper.Instance.PlaySoundEffectWithText(data.filePath, data.text, dir,
                        () =>
                        {
                            // When the text ends, entries without an interaction show the next
                            // line. Entries with one hide the text, because the next entry waits
                            // for the click.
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

          
            // The extra 0.5 s is padding after the clip. The coroutine handles only one entry;
            // OnInteraction starts the next.
            yield return new WaitForSeconds(time + 0.5f);
        }

        private void CheckRoleAnimation(SoundTimeLinePlayer.TimeLineData data)
        {
            foreach (var arm in _armatures)
            {
                foreach (var anim in arm.anims)
                {
                    // Captured before any scale change, so the stored value is the armature's
                    // scale as first seen.
                    if (!_armaturesScale.ContainsKey(arm.name))
                    {
                        _armaturesScale.Add(arm.name, arm.transform.localScale);
                    }

                    // The armature that lists this animation is activated, restored to its stored
                    // scale and played. The break ends the scan of that armature's list. Each
                    // non-matching name before a match zeroes the scale, so with anims ["a","b"]
                    // and "b" wanted, "a" first hides it and "b" restores it. Armatures lacking
                    // the animation end at zero scale.
                    if (anim == data.animation)
                    {
                        arm.gameObject.SetActive(true);
                        arm.transform.localScale = _armaturesScale[arm.name];
                        arm.PlayAnimation(data.animation, () =>
                        {
                            if (data.endAnimation != string.Empty)
                            {
                                arm.PlayAnimation(data.endAnimation);
                            }

                            if (data.interaction != string.Empty)
                            {
                                var go = _interactionGo[data.interaction];
                                // The activeSelf check keeps the hand hint from being shown again
                                // for an object that is already visible.
                                if (!go.activeSelf)
                                {
                                    go.SetActive(true);
                                    LevelPageManager.Instance.uiController.ShowHandClickTip(go.transform.position);
                                }
                            }
                        }, 0);
                        break;
                    }
                    else
                    {
                        arm.transform.localScale = Vector3.zero;
                    }
                }
            }

            var role = data.role;
            if (role != string.Empty)
            {
                bottomText.headIcon.sprite = headIconSprites[role];
            }
        }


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
            // The hand hint is cleared before base finishing logic runs, so it doesn't outlast the
            // story.
            LevelPageManager.Instance.uiController.HideHandClickTip();
            base.OnStoryFinish();
        }
    }
}
