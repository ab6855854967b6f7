/*
 * Plays level 3's closing dialogue. StartStory runs the base setup and then starts the
 * StartDialogue coroutine. ReadData adds six alternating sound directions. Each StartDialogue call
 * takes the next line and direction off the front of their lists, cross-fades the armature, and
 * plays the voice with its subtitle. With no lines left it calls SkipAll.
 */
using System.Collections;
using System.Linq;
using Bone2D;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace Level3
{
    public class LevelFinishStory : LevelStoryBase
    {
        public Armature mainArmature;
        
        protected override void Start()
        {
            base.Start();
        }

        public override void StartStory()
        {
            base.StartStory();
            StartAnimation();
        }

        void StartAnimation()
        {
            ShowArmature();
        }
        
        void ShowArmature()
        {
            StartCoroutine(StartDialogue());
        }

        protected override void ReadData()
        {
            base.ReadData();
            // Line n uses entry n: left becomes false in StartDialogue and right becomes true, so
            // the voices alternate starting from the left.
            _direction = new[]
            {
                SoundTimeLinePlayer.SoundDir.left, SoundTimeLinePlayer.SoundDir.right, SoundTimeLinePlayer.SoundDir.left, SoundTimeLinePlayer.SoundDir.right, SoundTimeLinePlayer.SoundDir.left, SoundTimeLinePlayer.SoundDir.right
            }.ToList();
        }

        /// <summary>
        /// Plays the next dialogue line: it removes the first line and direction and offers the
        /// next line when the voice ends; with no lines left the story ends.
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
            CheckRoleAnimation(data);
            // The first entry is left, so dir is false; the second is right, so dir is true.
            bool dir = _direction[0] != SoundTimeLinePlayer.SoundDir.left;
            _direction.RemoveAt(0);
            var time = AudioHelper.Instance.PlaySoundEffectWithText(data.filePath, data.text, dir, () => { bottomText.ShowNext(); });
            yield return new WaitForSeconds(time + 0.5f);
        }

        private void CheckRoleAnimation(SoundTimeLinePlayer.TimeLineData data)
        {
            // The animator state is the file path minus its first three characters; a path of
            // "ab/Idle" would cross-fade to "Idle". Paths shorter than three characters throw.
            var stateName = data.filePath.Substring(3);
            // The current line is already removed before this call, so with _totalDialogueCount at
            // 8 and 2 lines left the index is 6 and the swim sound plays.
            var index = _totalDialogueCount - _datas.Count;
            if (index == 6)
            {
                AudioManager.Instance.PlaySoundEffect("Sounds/LV1/swim",2f,1f);
            }
            mainArmature.animator.CrossFade(stateName, 0.1f);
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
            base.OnStoryFinish();
        }
    }
}
