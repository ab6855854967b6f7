/*
 * Plays one story scene row by row from the timeline rows in _datas. ReadData hides every
 * interaction object named in the rows and wires its click to OnInteraction. Each StartDialogue
 * call pops one row and one direction, shows the matching armature animation, and plays the row's
 * sound effects and its voice line with subtitle. When a row's animation ends, its interaction
 * object and the hand click tip appear, and clicking the object (or OnHoverFace) runs the next
 * row. When no rows remain, the story ends through SkipAll.
 */
using Bone2D;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace StoryPage1
{
    public class LevelStartStory : LevelStoryBase
    {
        [HideInInspector]
        public Armature mainArmature;
        public ParticleSystem storyWindowBoom;

        List<Armature> _armatures = new List<Armature>();
        Dictionary<string, GameObject> _interactionGo = new Dictionary<string, GameObject>();
        Dictionary<string, Vector3> _armaturesScale = new Dictionary<string, Vector3>();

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
            // Passes 0.2 seconds and StartAnimation to DelayCall; StartAnimation leads through
            // ShowArmature into the first StartDialogue.
            StartCoroutine(DelayCall(0.2f, StartAnimation));
        }

        /// <summary>
        /// Each named interaction object is found by scene name and hidden until its row's
        /// animation finishes. A missing object gets a placeholder with a collider and SpriteTouch
        /// in its place.
        /// </summary>
        protected override void ReadData()
        {
            base.ReadData();
            foreach (var item in _datas)
            {
                if (item.interaction != string.Empty)
                {
                    var obj = GameObject.Find(item.interaction);
                    if (obj == null)
                    {
                        Debug.LogError("缺少交互对象: " + item.interaction);
                        Debug.LogError("已经创建好，编辑器状态下复制保存即可！ ");
                        GameObject go = new GameObject();
                        // The placeholder is a child of this story object, so Destroy(gameObject)
                        // in OnStoryFinish removes it too.
                        go.transform.SetParent(transform);
                        go.name = item.interaction;
                        go.transform.localScale = Vector3.one;
                        go.AddComponent<CircleCollider2D>();
                        var touch = go.AddComponent<SpriteTouch>();
                        touch.layerMask = 1 << LayerMask.NameToLayer("Default");
                        // Dictionary.Add throws if two rows name the same interaction, so each
                        // interaction name may appear in only one row.
                        _interactionGo.Add(item.interaction, go);
                        go.SetActive(false);
                        // The lambda captures this row's own touch, so OnInteraction receives the
                        // component that was clicked.
                        touch.onClick.AddListener(() => OnInteraction(touch));
                    }
                    else
                    {
                        _interactionGo.Add(item.interaction, obj.gameObject);
                        obj.SetActive(false);
                        // An existing object without a SpriteTouch gets no click listener, so it
                        // cannot advance the dialogue through OnInteraction.
                        var touch = obj.GetComponent<SpriteTouch>();
                        if (touch != null)
                        {
                            touch.onClick.AddListener(() => OnInteraction(touch));
                        }
                    }
                }
            }
            Debug.Log("Data Readed!");
        }

        void OnInteraction(SpriteTouch touch)
        {
            AudioManager.Instance.PlaySoundEffect("UI/button", 1f, 0f);
            // Removing the listeners first means a second click cannot start a second
            // StartDialogue for the same row.
            touch.onClick.RemoveAllListeners();
            touch.gameObject.SetActive(false);
            StoryPageManager.Instance.uiController.HideHandClickTip();
            StartCoroutine(StartDialogue());
        }

        public void OnHoverFace(GameObject tool,GameObject target)
        {
            tool.gameObject.SetActive(false);
            target.gameObject.SetActive(false);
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
            // Each call consumes exactly one row; once none remain, the whole story is skipped.
            if (_datas.Count == 0)
            {
                SkipAll();
                yield break;
            }
            yield return new WaitForSeconds(0.3f);
            var data = _datas[0];
            // _datas and _direction are popped together, so they must hold the same number of
            // entries in matching order.
            _datas.RemoveAt(0);
            // Left gives false; any other side gives true.
            bool dir = _direction[0] != SoundTimeLinePlayer.SoundDir.left;
            _direction.RemoveAt(0);
            CheckRoleAnimation(data);
            //音效
            foreach (var item in data.soundEffects)
            {
                AudioHelper.Instance.PlaySoundEffect(item.path, 1f, item.delay);
                if (item.path == "bomb" && storyWindowBoom != null)
                {
                    // The particles fire at half the effect's delay. For example, a bomb with
                    // delay 1.0 plays its sound at 1.0 s and its particles at 0.5 s.
                    StartCoroutine(DelayCall(item.delay/2, () => storyWindowBoom.Play()));
                }
            }
            float time = 0;
            if (data.filePath != string.Empty) {
                // A voice without text plays after its own delay but is not waited on here, so
                // time stays 0 and the coroutine ends 0.5 s later.
                if (data.text == string.Empty)
                {
                    AudioHelper.Instance.PlaySoundEffect(data.filePath,1,data.delay);
                }
                else {
                    if (data.delay > 0)
                    {
                        yield return new WaitForSeconds(data.delay);
                    }
                    // The delay is waited out first, and the returned length plus 0.5 s becomes
                    // the final wait. In the callback, rows without an interaction call ShowNext,
                    // and rows with one hide the text.
                    time = AudioHelper.Instance.PlaySoundEffectWithText(data.filePath, data.text, dir,()=> {
                        if (data.interaction == string.Empty)
                        {
                            bottomText.ShowNext();
                        }
                        else {
                            bottomText.HideText();
                        }
                    });
                }
            }
            yield return new WaitForSeconds(time+0.5f);
        }

        void CheckRoleAnimation(SoundTimeLinePlayer.TimeLineData data) {
            foreach (var arm in _armatures)
            {
                foreach (var animName in arm.anims)
                {
                    // Each armature's first-seen scale is cached once under its name, so a hidden
                    // armature can be restored later. Armatures that share a name share one cached
                    // scale.
                    if (!_armaturesScale.ContainsKey(arm.name))
                    {
                        _armaturesScale.Add(arm.name, arm.transform.localScale);
                    }
                    // Within one armature, the first name equal to the row's animation shows it at
                    // its cached scale, plays it and stops the search of that armature's names.
                    // The other armatures are still checked.
                    if (animName == data.animation)
                    {
                        arm.gameObject.SetActive(true);
                        arm.transform.localScale = _armaturesScale[arm.name];
                        arm.PlayAnimation(data.animation,()=> {
                            if (data.endAnimation != string.Empty) {
                                arm.PlayAnimation(data.endAnimation);
                            }
                            if (data.interaction != string.Empty)
                            {
                                // ReadData registered every row's interaction name, so this lookup
                                // finds the object. The tip is shown only if the object is still
                                // hidden.
                                var go = _interactionGo[data.interaction];
                                if(!go.activeSelf)
                                {
                                    go.SetActive(true);
                                    StoryPageManager.Instance.uiController.ShowHandClickTip(go.transform.position);
                                }
                            }
                        }, 0f);
                        break;
                    }
                    else
                        arm.transform.localScale = Vector3.zero;
                }
            }
            //更换对话头像
            string role = data.role;
            if (role != string.Empty) {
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
            StoryPageManager.Instance.uiController.HideHandClickTip();
            base.OnStoryFinish();
            Destroy(gameObject);
        }
    }
}
