/*
 * Plays a level's opening story entry by entry from the timeline data loaded by the base class,
 * then destroys its own object when the story finishes. ReadData hides each entry's interaction
 * object and wires its click to OnInteraction. StartStory passes StartAnimation to DelayCall,
 * which begins the first StartDialogue. A run takes the front entry and direction, shows the
 * armatures owning its animation, hides the rest, and plays its sounds and voice text. It then
 * reveals the entry's interaction object after the animation, so the player's click begins the
 * next run, and SkipAll ends the story once no entries remain.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace Level1
{
    public class LevelStartStory : LevelStoryBase
    {
        [HideInInspector]
        public Bone2D.Armature mainArmature;


        /// <summary>
        /// Gathered in Awake from active children; CheckRoleAnimation walks the armatures in this
        /// order.
        /// </summary>
        private List<Bone2D.Armature> _armatures = new List<Bone2D.Armature>();
        /// <summary>
        /// Maps each interaction name to its object; ReadData fills it and the animation-end
        /// callback reads it.
        /// </summary>
        private Dictionary<string, GameObject> _interactionGo = new Dictionary<string, GameObject>();
        /// <summary>
        /// Records the original scale per armature name on first visit, so zero-scaled armatures
        /// can be restored later.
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
            // Because the Add calls below throw on a repeated key, two entries cannot name the
            // same interaction.
            foreach (SoundTimeLinePlayer.TimeLineData data in _datas)
            {
                if (data.interaction != string.Empty)
                {
                    GameObject interaction = GameObject.Find(data.interaction);
                    if (interaction == null)
                    {
                        // A placeholder stands in for the missing target.
                        Debug.LogError("缺少交互对象: " + data.interaction);
                        Debug.LogError("已经创建好，编辑器状态下复制保存即可！ ");
                        GameObject go = new GameObject();
                        go.transform.SetParent(transform);
                        go.name = data.interaction;
                        go.transform.localScale = Vector3.one;
                        CircleCollider2D cc = go.AddComponent<CircleCollider2D>();
                        cc.isTrigger = true;
                        SpriteTouch createdTouch = go.AddComponent<SpriteTouch>();
                        // Only bit 0 is set, which selects layer 0.
                        createdTouch.layerMask = 1 << 0;
                        _interactionGo.Add(data.interaction, go);
                        // Hidden until the entry's animation has played.
                        go.SetActive(false);
                        createdTouch.onClick.AddListener(() => { OnInteraction(createdTouch); });
                    }
                    else
                    {
                        _interactionGo.Add(data.interaction, interaction.gameObject);
                        // Find returns active objects only, so the target must be active at this
                        // point; without a SpriteTouch it gets no click handler.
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
            // Clearing listeners first means the object triggers at most one further run.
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
        /// Handles one entry per call; further entries start only when this is called again, for
        /// example from OnInteraction.
        /// </summary>
        protected override IEnumerator StartDialogue()
        {
            // With no entries left, the story is ended through SkipAll.
            if (_datas.Count == 0)
            {
                SkipAll();
                yield break;
            }

            yield return new WaitForSeconds(0.3f);

            SoundTimeLinePlayer.TimeLineData data = _datas[0];
            _datas.RemoveAt(0);
            // The two lists are consumed in step, so they need equal lengths; only left maps to
            // false.
            bool dir = _direction[0] != SoundTimeLinePlayer.SoundDir.left;
            _direction.RemoveAt(0);


            CheckRoleAnimation(data);

            foreach (SoundTimeLinePlayer.SoundEffect eff in data.soundEffects)
            {
                AudioHelper.Instance.PlaySoundEffect(eff.path, 1f, eff.delay);
            }

            // Remains 0 unless the voice has text, which leaves a 0.5 second closing wait.
            float time = 0;
            if (data.filePath != string.Empty)
            {
                if (data.text == string.Empty)
                {
                    AudioHelper.Instance.PlaySoundEffect(data.filePath, 1f, data.delay);

                }
                else
                {
                    // Only the text branch waits for the delay here; the other branch passes it to
                    // AudioHelper.
                    if (data.delay > 0)
                        yield return new WaitForSeconds(data.delay);


                    time = AudioHelper.Instance.PlaySoundEffectWithText(
                        data.filePath,
                        data.text,
                        dir,
                        () =>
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
            // With a returned time of 1.2 seconds, the coroutine waits 1.7 seconds before ending.
            yield return new WaitForSeconds(time + 0.5f);
        }

        private void CheckRoleAnimation(SoundTimeLinePlayer.TimeLineData data)
        {
            // An armature whose anims all differ from the entry's animation ends at zero scale;
            // one with no anims is untouched and gets no stored scale.
            foreach (Bone2D.Armature arm in _armatures)
            {
                foreach (string anim in arm.anims)
                {
                    if (!_armaturesScale.ContainsKey(arm.name))
                    {
                        _armaturesScale.Add(arm.name, arm.transform.localScale);
                    }

                    // Non-matching names before the match zero the scale, which the match then
                    // restores, so only the final state counts.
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
                                    // Skips objects already shown, so the hand tip is set only
                                    // once per reveal.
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

            string role = data.role;
            // Leaves the head icon unchanged when the entry has no role.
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
            LevelPageManager.Instance.uiController.HideHandClickTip();
            base.OnStoryFinish();
            // Destroyed after the base finish handling, so the start story exists only until it
            // ends.
            Destroy(gameObject);
        }
    }
}
