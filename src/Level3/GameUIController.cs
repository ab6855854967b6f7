/*
 * Level 3 game UI controller that adds one call opening the KillToothBugPopup popup from the given
 * transform.
 */
using UnityEngine;

using DG.Tweening;

namespace Level3
{
    public class GameUIController : BaseGameUIController
    {
        protected override void Awake()
        {
            base.Awake();
        }

        public void ShowKillToothBugPopup(Transform startPos)
        {
            BasePopUp.Show<KillToothBugPopupController>("KillToothBugPopup", startPos);
        }
    }
}
