/*
 * Plays a level story as a queue of timeline entries, one entry each time StartDialogue runs.
 * After the base ReadData fills _datas, ReadData binds each entry's named interaction object and
 * hides it. StartDialogue then takes the front entry and its direction, has CheckRoleAnimation
 * show the matching armature, and plays that entry's sound effects and voice with subtitles. When
 * an entry names an interaction, its object appears once the animation ends, and clicking it runs
 * the next entry through OnInteraction. Once the queue is empty, SkipAll is called.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bone2D;
using UnityEngine;
using Utils;
using UnityEngine.Events;

namespace Level4
{
    public class LevelFinishStory : LevelStoryBase
    {
        [HideInInspector] public Armature mainArmature;

        /// <summary>
        /// Holds only the armatures that are active when Awake runs, because
        /// GetComponentsInChildren skips inactive ones by default; CheckRoleAnimation shows or
        /// hides only these.
        /// </summary>
        private List<Armature> _armatures = new();
        private readonly Dictionary<string, GameObject> _interactionGo = new();
        /// <summary>
        /// Holds each armature's scale from its first pass through CheckRoleAnimation, keyed by
        /// name, so armatures that share a name share one saved scale.
        /// </summary>
        private readonly Dictionary<string, Vector3> _armaturesScale = new();

        private void Awake()
        {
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
            StartCoroutine(DelayCall(0.2f, StartAnimation));
        }

        protected override void ReadData()
        {
            base.ReadData();

            // Each interaction name must be unique across entries, since Dictionary.Add throws on
            // a repeated key.
            foreach (var data in _datas)
                if (data.interaction != string.Empty)
                {
                    var go = GameObject.Find(data.interaction);
                    if (go == null)
                    {
                        Debug.LogError("缺少交互对象: " + data.interaction);
                        Debug.LogError("已经创建好，编辑器状态下复制保存即可！ ");
                        // Builds a clickable object under this story: a trigger CircleCollider2D
                        // plus a SpriteTouch with layer mask 1, registered and kept hidden until
                        // its animation ends.
                        var newGo = new GameObject();
                        newGo.transform.SetParent(transform);
                        newGo.name = data.interaction;
                        newGo.transform.localScale = Vector3.one;
                        var col = newGo.AddComponent<CircleCollider2D>();
                        col.isTrigger = true;
                        var spriteTouch = newGo.AddComponent<SpriteTouch>();
                        spriteTouch.layerMask = 1;
                        _interactionGo.Add(data.interaction, newGo);
                        newGo.SetActive(false);
                        spriteTouch.onClick.AddListener(() => { OnInteraction(spriteTouch); });
                    }
                    else
                    {
                        _interactionGo.Add(data.interaction, go.gameObject);
                        go.SetActive(false);
                        // An existing object without a SpriteTouch is still registered and shown
                        // later, but it gets no click handler.
                        var touch = go.GetComponent<SpriteTouch>();
                        if (touch != null)
                            touch.onClick.AddListener(() => { OnInteraction(touch); });
                    }
                }

            Debug.Log("Data Readed!");
        }

        /// <summary>
        /// Removing the listeners and hiding the object before the next run stops a second click
        /// from starting another run.
        /// </summary>
        private void OnInteraction(SpriteTouch touch)
        {
            AudioManager.Instance.PlaySoundEffect("UI/button");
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
        /// Each run pops the front of _datas and _direction together, so _direction needs an item
        /// for every remaining entry. Example: a delay of 1 and a returned clip time of 3 give 0.3
        /// + 1 + 3 + 0.5 = 4.8 s.
        /// </summary>
        protected override IEnumerator StartDialogue()
        {
            if (_datas.Count == 0)
            {
                SkipAll();
                yield break;
            }

            yield return new WaitForSeconds(0.3f);
            var data = _datas[0];
            _datas.RemoveAt(0);
            var dir = _direction[0] != SoundTimeLinePlayer.SoundDir.left;
            _direction.RemoveAt(0);
            CheckRoleAnimation(data);
            foreach (var effect in data.soundEffects) AudioHelper.Instance.PlaySoundEffect(effect.path, 1, effect.delay);

            var time = 0f;
            if (data.filePath != string.Empty)
            {
                // Without text, the delay goes to PlaySoundEffect instead of a wait here, and time
                // stays 0, so the run ends 0.8 s after it starts.
                if (data.text == string.Empty)
                {
                    AudioHelper.Instance.PlaySoundEffect(data.filePath, 1, data.delay);
                }
                else
                {
                    if (data.delay > 0) yield return new WaitForSeconds(data.delay);
                    time = AudioHelper.Instance.PlaySoundEffectWithText(data.filePath, data.text, dir, () =>
                    {
                        // Entries with an interaction hide the text and wait for the click; the
                        // others call ShowNext.
                        if (data.interaction == string.Empty)
                            bottomText.ShowNext();
                        else
                            bottomText.HideText();
                    });
                }
            }

            yield return new WaitForSeconds(time + .5f);
        }

        /// <summary>
        /// Example: an armature with anims idle and talk, for animation talk, is scaled to zero at
        /// idle, then restored and played at talk. An armature with only walk stays at zero scale
        /// but active, and one with no anims is left as it is.
        /// </summary>
        private void CheckRoleAnimation(SoundTimeLinePlayer.TimeLineData data)
        {
            foreach (var arm in _armatures)
            {
                foreach (var anim in arm.anims)
                {
                    // The scale is saved before the zeroing below, so the value kept is the
                    // original scale.
                    if (!_armaturesScale.ContainsKey(arm.name))
                        _armaturesScale.Add(arm.name, arm.transform.localScale);
                    if (anim == data.animation)
                    {
                        arm.gameObject.SetActive(true);
                        arm.transform.localScale = _armaturesScale[arm.name];
                        // When the animation ends, the end animation plays, and the interaction
                        // object is shown once with the hand tip at its position.
                        arm.PlayAnimation(data.animation, () =>
                        {
                            if (data.endAnimation != string.Empty) arm.PlayAnimation(data.endAnimation);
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

            var role = data.role;
            if (role != string.Empty) bottomText.headIcon.sprite = headIconSprites[role];
        }

        public override void Skip()
        {
            base.Skip();
        }

        public override void SkipAll()
        {
            base.SkipAll();
        }

        /// <summary>
        /// Hides any hand tip still showing for an unclicked interaction.
        /// </summary>
        protected override void OnStoryFinish()
        {
            LevelPageManager.Instance.uiController.HideHandClickTip();
            base.OnStoryFinish();
        }
    }
}
