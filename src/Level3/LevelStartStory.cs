/*
 * Runs a level's opening story as a list of dialogue entries loaded by the base class. Each
 * StartDialogue call takes the front entry and its direction, shows the armature that owns the
 * entry's animation, and plays the entry's sounds and subtitle. An entry that names an interaction
 * keeps that object hidden until its animation completes, then shows it with a hand tip. Clicking
 * the object starts the next entry. StartStory begins the first entry after a short delay, and an
 * empty list calls SkipAll; OnStoryFinish hides the tip, stops audio and destroys this object.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Level3
{
    public class LevelStartStory : LevelStoryBase
    {
        /// <summary>
        /// Filled in Awake from the first Bone2D.Armature found among this object's children.
        /// </summary>
        [HideInInspector]
        public Bone2D.Armature mainArmature;
        /// <summary>
        /// All armatures under this object; CheckRoleAnimation shows the one owning an entry's
        /// animation and shrinks the others to zero scale.
        /// </summary>
        List<Bone2D.Armature> _armatures = new List<Bone2D.Armature>();
        /// <summary>
        /// Maps each interaction name to its scene object, found or created in ReadData; Add throws
        /// on a repeated key, so each interaction name can appear in only one entry.
        /// </summary>
        Dictionary<string, GameObject> _interactionGo = new Dictionary<string, GameObject>();
        /// <summary>
        /// Holds each armature's scale from the first time it is examined, so it can be restored
        /// after being zeroed; armatures with the same name share one entry.
        /// </summary>
        Dictionary<string, Vector3> _armaturesScale = new Dictionary<string, Vector3>();

        void Awake()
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
            // The first entry starts 0.2 seconds later, by way of StartAnimation and ShowArmature.
            StartCoroutine(DelayCall(0.2f, StartAnimation));
        }

        protected override void ReadData()
        {
            base.ReadData();

            foreach (var item in _datas)
            {
                // Only entries that name an interaction get an object, and it stays inactive until
                // CheckRoleAnimation reveals it.
                if (item.interaction != string.Empty)
                {
                    var go = GameObject.Find(item.interaction);
                    if (go == null)
                    {
                        Debug.LogError("缺少交互对象: " + item.interaction);
                        Debug.LogError("已经创建好，编辑器状态下复制保存即可！ ");
                        // A placeholder with a trigger collider and SpriteTouch is built so it can
                        // be copied into the scene; until then it stands in for the object.
                        var obj = new GameObject();
                        obj.transform.SetParent(transform);
                        obj.name = item.interaction;
                        obj.transform.localScale = Vector3.one;
                        var col = obj.AddComponent<CircleCollider2D>();
                        col.isTrigger = true;
                        var touch = obj.AddComponent<SpriteTouch>();
                        touch.layerMask = 1;
                        _interactionGo.Add(item.interaction, obj);
                        obj.SetActive(false);
                        // The lambda captures this touch, so OnInteraction can remove exactly
                        // these listeners after the first click.
                        touch.onClick.AddListener(() => { OnInteraction(touch); });
                    }
                    else
                    {
                        _interactionGo.Add(item.interaction, go.gameObject);
                        go.SetActive(false);
                        // A scene object without a SpriteTouch is still registered and hidden, but
                        // clicking it never starts the next entry.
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
            }
            Debug.Log("Data Readed!");
        }


        void OnInteraction(SpriteTouch touch)
        {
            AudioManager.Instance.PlaySoundEffect("UI/button", 1f, 0f);
            // Removing the listeners and hiding the object makes the click fire once, so one
            // interaction advances the story by a single entry.
            touch.onClick.RemoveAllListeners();
            touch.gameObject.SetActive(false);
            LevelPageManager.Instance.uiController.HideHandClickTip();
            StartCoroutine(StartDialogue());
        }

        void StartAnimation()
        {
            ShowArmature();
        }

        void ShowArmature()
        {
            StartCoroutine(StartDialogue());
        }

        protected override IEnumerator StartDialogue()
        {
            // When the list is used up, the story ends here instead of reading index zero.
            if (_datas.Count == 0)
            {
                SkipAll();
                yield break;
            }

            yield return new WaitForSeconds(0.3f);
            var data = _datas[0];
            _datas.RemoveAt(0);
            // The direction list runs parallel to the entries, so both are removed together; dir
            // is true for every direction except left.
            bool dir = _direction[0] != SoundTimeLinePlayer.SoundDir.left;
            _direction.RemoveAt(0);
            CheckRoleAnimation(data);

            foreach (var item in data.soundEffects)
            {
                AudioHelper.Instance.PlaySoundEffect(item.path, 1, item.delay);
            }

            float time = 0;
            // Without text, the sound plays with its own delay and time stays 0, so only 0.5
            // seconds is waited. With text, the delay is waited here and the returned duration is
            // used; for example, a 2.4 second line gives a 2.9 second wait.
            if (data.filePath != string.Empty)
            {
                if (data.text == string.Empty)
                    AudioHelper.Instance.PlaySoundEffect(data.filePath, 1, data.delay);
                else
                {
                    if (data.delay > 0)
                        yield return new WaitForSeconds(data.delay);
                    // When the voice line ends, the subtitle moves to its next line, unless this
                    // entry waits for a click; in that case the subtitle is hidden.
                    time = AudioHelper.Instance.PlaySoundEffectWithText(data.filePath, data.text, dir, () =>
                    {
                        if (data.interaction == string.Empty)
                            bottomText.ShowNext();
                        else
                            bottomText.HideText();
                    });
                }
            }
            yield return new WaitForSeconds(time + 0.5f);
        }

        void CheckRoleAnimation(SoundTimeLinePlayer.TimeLineData data)
        {
            foreach (var arm in _armatures)
            {
                foreach (var animName in arm.anims)
                {
                    // The scale is recorded before any zeroing, so later restores use the original
                    // value.
                    if (!_armaturesScale.ContainsKey(arm.name))
                    {
                        _armaturesScale.Add(arm.name, arm.transform.localScale);
                    }

                    if (animName == data.animation)
                    {
                        arm.gameObject.SetActive(true);
                        arm.transform.localScale = _armaturesScale[arm.name];
                        // The completion callback chains the optional end animation. It reveals
                        // the interaction object and its hand tip only if the object is still
                        // inactive.
                        arm.PlayAnimation(data.animation, () =>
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
                        }, 0f);
                        break;
                    }
                    // This runs for each non-matching name checked before a match. An armature
                    // that owns none of the entry's animations ends at zero scale, which hides it
                    // without deactivating it.
                    arm.transform.localScale = Vector3.zero;
                }

            }

            var role = data.role;
            if (role != string.Empty)
            {
                // The speaker icon changes only when the entry names a role; otherwise the
                // previous icon stays.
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
            // The tip is hidden before the base finish runs, and the story object is destroyed
            // last, which also stops its coroutines.
            LevelPageManager.Instance.uiController.HideHandClickTip();
            base.OnStoryFinish();
            AudioManager.Instance.StopAll(false);
            Destroy(gameObject);
        }
    }
}
