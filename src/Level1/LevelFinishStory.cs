/*
 * Plays a level's closing story as a queue of timeline entries, one entry per StartDialogue run.
 * ReadData, after the base class loads _datas, hides every named interaction object and hooks its
 * click to OnInteraction. StartStory then hands StartAnimation to DelayCall, which leads to the
 * first StartDialogue. Each run pops one entry and its direction, shows only the armatures that
 * own the entry's animation, and plays its sound and text. When the entry names an interaction,
 * the run reveals that object once the animation ends, so a click starts the next run. An empty
 * queue ends the story through SkipAll.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace Level1
{
    public class LevelFinishStory : LevelStoryBase
    {

        [HideInInspector]
        public Bone2D.Armature mainArmature;


        /// <summary>
        /// Filled in Awake from active children only, and CheckRoleAnimation visits the armatures
        /// in this list order.
        /// </summary>
        private List<Bone2D.Armature> _armatures = new List<Bone2D.Armature>();
        /// <summary>
        /// Maps each interaction name to the object that shows it; ReadData registers the objects
        /// and the animation-end callback looks them up.
        /// </summary>
        private Dictionary<string, GameObject> _interactionGo = new Dictionary<string, GameObject>();
        /// <summary>
        /// Holds each armature's scale as first seen, keyed by name, so an armature hidden by zero
        /// scale can be restored; armatures sharing a name share one entry.
        /// </summary>
        private Dictionary<string, Vector3> _armaturesScale = new Dictionary<string, Vector3>();


        // Use this for initialization
        private void Awake()
        {
            mainArmature = transform.GetComponentInChildren<Bone2D.Armature>();
            _armatures = transform.GetComponentsInChildren<Bone2D.Armature>().ToList();
        }

        protected override void Start()
        {
            base.Start();
        }

        public override void StartStory()
        {
            base.StartStory();
            StartCoroutine(
                DelayCall(
                    0.2f,
                    StartAnimation));
        }

        protected override void ReadData()
        {
            base.ReadData();
            // Only entries with an interaction name are handled. The Dictionary Add calls throw on
            // a repeated name, so each interaction name must be unique across the entries.
            foreach (SoundTimeLinePlayer.TimeLineData data in _datas)
            {
                if (data.interaction != string.Empty)
                {
                    GameObject interaction = GameObject.Find(data.interaction);
                    if (interaction == null)
                    {
                        // When the target is missing, a placeholder with a trigger collider and
                        // SpriteTouch is built under this object and stands in for it.
                        Debug.LogError("缺少交互对象: " + data.interaction);
                        Debug.LogError("已经创建好，编辑器状态下复制保存即可！ ");
                        GameObject go = new GameObject();
                        go.transform.SetParent(transform);
                        go.name = data.interaction;
                        go.transform.localScale = Vector3.one;
                        CircleCollider2D cc = go.AddComponent<CircleCollider2D>();
                        cc.isTrigger = true;
                        SpriteTouch createdTouch = go.AddComponent<SpriteTouch>();
                        // A mask with only bit 0 set, which selects Unity layer 0.
                        createdTouch.layerMask = 1 << 0;
                        _interactionGo.Add(data.interaction, go);
                        // The placeholder starts hidden, like a found target, until
                        // CheckRoleAnimation reveals it.
                        go.SetActive(false);
                        createdTouch.onClick.AddListener(() => { OnInteraction(createdTouch); });
                    }
                    else
                    {
                        _interactionGo.Add(data.interaction, interaction.gameObject);
                        // GameObject.Find only sees active objects, so the target must be active
                        // when ReadData runs; it stays hidden from here until its entry's
                        // animation ends. If it has no SpriteTouch, no click handler is attached.
                        interaction.SetActive(false);
                        SpriteTouch touch = interaction.GetComponent<SpriteTouch>();
                        if (touch != null)
                        {
                            touch.onClick.AddListener(
                                () =>
                                {
                                    OnInteraction(touch);
                                });
                        }
                    }
                }
            }
            Debug.Log("Data Readed!");
        }

        private void OnInteraction(SpriteTouch touch)
        {
            AudioManager.Instance.PlaySoundEffect("UI/button");
            // Listeners are dropped before the next run starts, so a second click on the same
            // object cannot start another dialogue run.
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

        /// <summary>
        /// Runs one entry and then ends without looping, so the following entry starts only when
        /// something calls this again, such as OnInteraction after a click.
        /// </summary>
        protected override IEnumerator StartDialogue()
        {
            // An empty queue means every entry has played, so the story ends here.
            if (_datas.Count == 0)
            {
                SkipAll();
                yield break;
            }

            yield return new WaitForSeconds(0.3f);

            SoundTimeLinePlayer.TimeLineData data = _datas[0];
            _datas.RemoveAt(0);
            // _datas and _direction are popped together and must stay the same length; any
            // direction other than left gives true.
            bool dir = _direction[0] != SoundTimeLinePlayer.SoundDir.left;
            _direction.RemoveAt(0);


            CheckRoleAnimation(data);

            foreach (SoundTimeLinePlayer.SoundEffect eff in data.soundEffects)
            {
                AudioHelper.Instance.PlaySoundEffect(eff.path, 1f, eff.delay);
            }

            // Stays 0 when there is no voice file or the voice has no text, so the closing wait is
            // then just 0.5 seconds.
            float time = 0;
            if (data.filePath != string.Empty)
            {
                if (data.text == string.Empty)
                {
                    // Without text, the delay is passed to AudioHelper instead of being waited
                    // here, so the coroutine does not pause for it.
                    AudioHelper.Instance.PlaySoundEffect(data.filePath, 1f, data.delay);

                }
                else
                {
                    if (data.delay > 0)
                        yield return new WaitForSeconds(data.delay);


                    // The returned time sets the closing wait: a clip reported as 2.5 seconds
                    // gives a wait of 3.0 seconds.
                    time = AudioHelper.Instance.PlaySoundEffectWithText(
                        data.filePath,
                        data.text,
                        dir,
                        () =>
                        {
                            // Entries without an interaction let the bottom text move on; entries
                            // with one hide the text and wait for the click.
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
            yield return new WaitForSeconds(time + 0.5f);
        }

        private void CheckRoleAnimation(SoundTimeLinePlayer.TimeLineData data)
        {
            // Each armature ends either shown at its stored scale, if one of its animations
            // matches, or at zero scale. An armature with an empty anims list is left as it is.
            foreach (Bone2D.Armature arm in _armatures)
            {
                foreach (string anim in arm.anims)
                {
                    if (!_armaturesScale.ContainsKey(arm.name))
                    {
                        _armaturesScale.Add(arm.name, arm.transform.localScale);
                    }

                    // Example: for anims [idle, wave] and data.animation wave, idle first sets the
                    // scale to zero, then wave restores the stored scale and breaks.
                    if (anim == data.animation)
                    {
                        arm.gameObject.SetActive(true);
                        arm.transform.localScale = _armaturesScale[arm.name];
                        arm.PlayAnimation(
                            data.animation,
                            () =>
                            {
                                if (data.endAnimation != string.Empty)
                                    arm.PlayAnimation(data.endAnimation);
                                if (data.interaction != string.Empty)
                                {
                                    GameObject go = _interactionGo[data.interaction];
                                    // The activeSelf check keeps the hand tip from being shown
                                    // again for an object already revealed.
                                    if (!go.activeSelf)
                                    {
                                        go.SetActive(true);
                                        LevelPageManager.Instance.uiController.ShowHandClickTip(go.transform.position);
                                    }
                                }
                            });
                        break;
                    }
                    // Zero scale hides a non-matching armature while keeping it active.
                    arm.transform.localScale = Vector3.zero;
                }
            }

            string role = data.role;
            // An empty role keeps the previous head icon.
            if (role != string.Empty)
                bottomText.headIcon.sprite = headIconSprites[role];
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
            // The hand tip is hidden first so it does not stay on screen after the story ends.
            LevelPageManager.Instance.uiController.HideHandClickTip();
            base.OnStoryFinish();
        }
    }
}
