using System.Collections;
using UnityEngine;

namespace Level5
{
    /// <summary>
    /// Level5's view: the level holds no start story, and with all tools done the finish story
    /// plays before the level is complete.
    /// </summary>
    public class GameViewController : BaseGameViewController
    {
        [Space]
        public LevelFinishStory finishStory;

        /// <summary>
        /// No story opens this level, so the callback runs at once.
        /// </summary>
        public void ShowStory(System.Action callBack)
        {
            callBack();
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
