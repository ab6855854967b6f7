using System.Collections;
using UnityEngine;

namespace Level4
{
    /// <summary>
    /// Level4's view: the start story opens the level, the popups' steps report back here, and with
    /// all tools done the finish story plays before the level is complete.
    /// </summary>
    public class GameViewController : BaseGameViewController
    {
        [Space]
        public LevelStartStory startStory;
        public LevelFinishStory finishStory;

        public void ShowStory(System.Action callBack)
        {
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
            startStory.OnStoryEnd += callBack;
            startStory.StartStory();
        }

        /// <summary>
        /// Sent by GameUIController when the jigsaw popup finishes.
        /// </summary>
        public void OnJigsawToothDone()
        {
            ToolFinished(container, LevelPageManager.Instance);
        }

        protected override void OnAllToolsDone()
        {
            StartCoroutine(StartFinishStory());
        }

        IEnumerator StartFinishStory()
        {
            LevelPageManager.Instance.uiController.HidePlate();
            // The plate has 0.7 s to leave before the finish story starts.
            yield return new WaitForSeconds(0.7f);
            finishStory.OnStoryEnd += OnGameDone;
            finishStory.StartStory();
        }
    }
}
