/*
 * Level 2 UI controller that only calls the base Awake and adds nothing else.
 */
using UnityEngine;
using DG.Tweening;
using HedgehogTeam.EasyTouch;

namespace Level2
{
    public class GameUIController : BaseGameUIController
    {
        protected override void Awake()
        {
            base.Awake();
        }
    }
}
