/*
 * Opens this level's popups by prefab name, each anchored at a given transform. Only the jigsaw
 * popup reports back to the game view when it finishes.
 */
using UnityEngine;

namespace Level4
{
    public class GameUIController : BaseGameUIController
    {
        protected override void Awake()
        {
            base.Awake();
        }

		public void ShowKillMouthBugPopup(Transform startPos)
		{
			BasePopUp.Show<KillMouthBugPopupController>("KillMouthBugPopup", startPos);
		}

        public void ShowMakeToothpastePopup(Transform startPos)
        {
            BasePopUp.Show<MakeToothpastePopupController>("MakeToothpastePopup", startPos);
        }

        public void ShowJigsawToothPopup(Transform startPos)
        {
            var popup = BasePopUp.Show<JigsawSecondPopController>("JigsawToothPopup", startPos);
            // SendMessage calls OnJigsawToothDone by name on the game view's components.
            popup.OnFinished += () =>
            {
                LevelPageManager.Instance.gameViewController.SendMessage("OnJigsawToothDone");
            };
        }

	}
    

}
