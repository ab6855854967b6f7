/*
 * Adds nothing for level five; Awake only calls BaseGameUIController's Awake.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Level5
{
    public class GameUIController : BaseGameUIController
    {
        protected override void Awake()
        {
            base.Awake();
        }
    }
}
