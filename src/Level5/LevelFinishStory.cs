/*
 * Runs a queued story sequence. After a short delay, each step takes the next timeline entry and
 * its direction off the queue. It plays the matching skeleton animation and hides the other
 * armatures by zeroing their scale. It then fires the entry's sound effects and voiced text. When
 * an entry's animation ends, its tap hotspot may be revealed, and tapping that hotspot starts the
 * next step; once the queue is empty the story skips to its end. The hotspot table filled in
 * ReadData is indexed during playback, so data must be read before dialogue starts.
 */
using Bone2D;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Level5 {
    public class LevelFinishStory : LevelStoryBase {
        [HideInInspector]
        public Armature mainArmature;
        /// <summary>
        /// Replaced in Awake by every active Armature under this object; the default
        /// GetComponentsInChildren overload skips inactive ones.
        /// </summary>
        private List<Armature> _armatures = new List<Armature>();
        /// <summary>
        /// Hotspots keyed by interaction name; a name appearing twice in the data would make Add
        /// throw.
        /// </summary>
        private Dictionary<string, GameObject> _interactionGo = new Dictionary<string, GameObject>();
        /// <summary>
        /// Scale each armature had when first checked, keyed by GameObject name, so armatures
        /// sharing a name share one saved scale.
        /// </summary>
        private Dictionary<string, Vector3> _armaturesScale = new Dictionary<string, Vector3>();

        /// <summary>
        /// mainArmature is simply the first Armature found beneath this object.
        /// </summary>
        private void Awake() {
            mainArmature = transform.GetComponentInChildren<Armature>();
            _armatures = transform.GetComponentsInChildren<Armature>().ToList();
        }
        protected override void Start() {
            base.Start();
        }
        public override void StartStory() {
            base.StartStory();
            // The first dialogue step begins 0.2 seconds after the story starts.
            StartCoroutine(DelayCall(0.2f, StartAnimation));
        }
        protected override void ReadData() {
            base.ReadData();
            foreach (var data in _datas) {
                // Only entries that name an interaction get a hotspot; the others are skipped.
                if (data.interaction != string.Empty) {
                    GameObject go = GameObject.Find(data.interaction);
                    if (go == null) {
                        Debug.LogError("缺少交互对象: " + data.interaction);
                        Debug.LogError("已经创建好，编辑器状态下复制保存即可！ ");
                        // When the hotspot is missing, a placeholder with a trigger collider and
                        // SpriteTouch is built under this object and stands in for it.
                        GameObject newGO = new GameObject();
                        // The placeholder is named after the interaction, so a later
                        // GameObject.Find with that name reaches it.
                        newGO.transform.SetParent(transform);
                        newGO.name = data.interaction;
                        newGO.transform.localScale = Vector3.one;
                        CircleCollider2D col = newGO.AddComponent<CircleCollider2D>();
                        col.isTrigger = true;
                        SpriteTouch spriteTouch = newGO.AddComponent<SpriteTouch>();
                        spriteTouch.layerMask = 1;
                        _interactionGo.Add(data.interaction, newGO);
                        // Hidden until the entry's animation finishes in CheckRoleAnimation.
                        newGO.SetActive(false);
                        spriteTouch.onClick.AddListener(() => { OnInteraction(spriteTouch); });
                    }else {
                        _interactionGo.Add(data.interaction, go.gameObject);
                        go.SetActive(false);
                        // An existing object without SpriteTouch is registered and shown later but
                        // gets no listener, so tapping it does not continue the story.
                        SpriteTouch touch = go.GetComponent<SpriteTouch>();
                        if(touch != null) {
                            touch.onClick.AddListener(() => {
                                OnInteraction(touch);
                            });
                        }
                    }
                }
            }
            Debug.Log("Data Readed!");
        }
        /// <summary>
        /// All listeners are removed before the next step starts, so repeated taps cannot start the
        /// same step twice.
        /// </summary>
        private void OnInteraction(SpriteTouch touch) {
            AudioManager.Instance.PlaySoundEffect("UI/button", 1f, 0f);
            touch.onClick.RemoveAllListeners();
            touch.gameObject.SetActive(false);
            LevelPageManager.Instance.uiController.HideHandClickTip();
            StartCoroutine(StartDialogue());
        }
        private void StartAnimation() {
            ShowArmature();
        }
        private void ShowArmature() {
            StartCoroutine(StartDialogue());
        }
        protected override IEnumerator StartDialogue() {
            // With an empty queue, SkipAll ends the story.
            if (_datas.Count == 0) {
                SkipAll();
                yield break;
            }
            yield return new WaitForSeconds(0.3f);
            // _datas and _direction are consumed in lockstep, so _direction must hold at least as
            // many entries as _datas.
            var data = _datas[0];
            _datas.RemoveAt(0);
            // dir is true for every direction except left.
            bool dir = _direction[0] != SoundTimeLinePlayer.SoundDir.left;
            _direction.RemoveAt(0);
            CheckRoleAnimation(data);
            foreach (var effect in data.soundEffects) {
                AudioHelper.Instance.PlaySoundEffect(effect.path, 1f, effect.delay);
            }
            float time = 0f;
            if (data.filePath != string.Empty) {
                // Without text, the audio helper applies the delay itself and time stays 0, so
                // this step only waits 0.5 seconds.
                if (data.text == string.Empty) {
                    AudioHelper.Instance.PlaySoundEffect(data.filePath, 1f, data.delay);
                } else {
                    if (data.delay > 0f) {
                        yield return new WaitForSeconds(data.delay);
                    }
                    // Example: delay 1 and a returned duration of 3 give about 0.3 + 1 + 3 + 0.5
                    // seconds for this step; at completion, entries with a hotspot hide the text
                    // and leave progress to the tap.
                    time = AudioHelper.Instance.PlaySoundEffectWithText(data.filePath, data.text, dir, () => {
                        if (data.interaction == string.Empty) {
                            bottomText.ShowNext();
                        } else {
                            bottomText.HideText();
                        }
                    });
                }
                
            }

            yield return new WaitForSeconds(time + 0.5f);
        }
        /// <summary>
        /// Scans each armature's animation names in order and zeroes its scale for every
        /// non-matching name until a match restores the saved scale. For example, anims idle then
        /// wave with data.animation wave: idle sets scale zero, wave restores it and plays. An
        /// armature with no match stays invisible.
        /// </summary>
        private void CheckRoleAnimation(SoundTimeLinePlayer.TimeLineData data) {
            foreach (var arm in _armatures) {
                foreach (var animName in arm.anims) {
                    if (!_armaturesScale.ContainsKey(arm.name)) {
                        _armaturesScale.Add(arm.name, arm.transform.localScale);
                    }
                    if (animName == data.animation) {
                        arm.gameObject.SetActive(true);
                        arm.transform.localScale = _armaturesScale[arm.name];
                        arm.PlayAnimation(data.animation, () => {
                            if (data.endAnimation != string.Empty) {
                                arm.PlayAnimation(data.endAnimation);
                            }
                            if (data.interaction != string.Empty) {
                                var go = _interactionGo[data.interaction];
                                // The activeSelf check keeps the hand tip from being shown again
                                // for a hotspot that is already visible.
                                if (!go.activeSelf) {
                                    go.SetActive(true);
                                    LevelPageManager.Instance.uiController.ShowHandClickTip(go.transform.position);
                                }
                            }
                        }, 0f);
                        break;
                    } else {
                        arm.transform.localScale = Vector3.zero;
                    }
                }
            }

            var role = data.role;
            if (role != string.Empty) {
                // Any non-empty role must be a key in headIconSprites.
                bottomText.headIcon.sprite = headIconSprites[role];
            }
        }
        public override void Skip() {
            base.Skip();
        }
        public override void SkipAll() {
            base.SkipAll();
        }
        protected override void OnStoryFinish() {
            // Clears a hand tip that may still be visible when the story ends.
            LevelPageManager.Instance.uiController.HideHandClickTip();
            base.OnStoryFinish();
        }
    }
}
