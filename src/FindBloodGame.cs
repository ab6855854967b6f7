/*
 * Runs a find-the-blood minigame in which a joystick steers a mask body that catches drifting
 * blood objects. Each catch shrinks the blood, then pops the next slot icon under bottom. When the
 * count of finished shrinks equals the number of blood objects under bloodParent, a voice plays
 * and its end plays particles and a sound and raises OnFindBloodGameDone. StartGame activates
 * every blood object and shows a hand tip at the joystick, which hides at the first joystick move.
 */
using System;

using DG.Tweening;

using UnityEngine;
using UnityEngine.UI;

public class FindBloodGame : MonoBehaviour
{
    public Rigidbody2D maskBody;
    public JoystickController joystick;
    public BloodMask bloodMask;

    public Transform bloodParent;
    public RectTransform handClickTip;
    public ParticleSystem particle;

    public RectTransform bottom;

    private int _findCount = 0;

    public event Action OnFindBloodGameDone;
    public event Action OnFindBloodGameExit;
    void Start()
    {
        // The mask moves at four times the stick direction and catches blood only while the stick
        // is held; releasing it stops the mask and turns detection off.
        joystick.OnJoystickMovement += delegate (JoystickController stick, Vector2 direction)
        {
            maskBody.velocity = direction * 4f;
            bloodMask.isEnable = true;

            StopHint();
        };

        joystick.OnEndJoystickMovement += delegate (JoystickController stick)
        {
            maskBody.velocity = Vector2.zero;
            bloodMask.isEnable = false;
        };

        // A local captured by the handler below, so the first-find voice plays once per Start
        // rather than on every catch.
        bool playedFindVoice = false;

        bloodMask.OnFindBlood += delegate (Transform blood)
        {
            if (!playedFindVoice)
            {
                AudioManager.Instance.PlaySoundEffect("Vo/76", 1);
            }
            playedFindVoice = true;

            // The shrink waits 1 s and runs 0.7 s; only on completion does _findCount pick a slot,
            // so bottom needs at least as many children as bloodParent, each with a child to scale
            // up.
            blood.DOScale(Vector3.zero, 0.7f).SetEase(Ease.InBack).OnComplete(delegate
            {
                var t = bottom.GetChild(_findCount++).GetChild(0);
                t.DOScale(Vector3.one, 0.5f);

                // The shrinks end one per find, so the count reaches the number of cells at the last one.
                if(_findCount == bloodParent.childCount)
                {
                    // Particles go to the last blood found, and the done event fires only after
                    // this voice ends.
                    AudioManager.Instance.PlaySoundEffectWithCallBack("Vo/77", 1, 0, delegate
                    {
                        if (particle != null)
                        {
                            particle.transform.position = blood.position;
                            particle.Play();
                        }

                        AudioManager.Instance.PlaySoundEffect("UI/shiny");

                        if (OnFindBloodGameDone != null)
                        {
                            OnFindBloodGameDone();
                        }
                    });
                }
            }).SetDelay(1);
        };
    }

    public void StartGame()
    {
        foreach (Transform item in bloodParent)
        {
            item.gameObject.SetActive(true);
        }

        StartHint();
    }

    public void StopGame()
    {
        // Only the joystick component is disabled; a blood already shrinking still completes and
        // counts.
        joystick.enabled = false;
    }

    private void StartHint()
    {
        if (handClickTip == null)
            return;

        handClickTip.transform.position = joystick.transform.position;
        handClickTip.gameObject.SetActive(true);
    }

    private void StopHint()
    {
        if (handClickTip == null)
            return;

        handClickTip.gameObject.SetActive(false);
    }

    public void Close()
    {
        if (OnFindBloodGameExit != null)
        {
            OnFindBloodGameExit();
        }
    }
}
