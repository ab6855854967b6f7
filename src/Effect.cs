/*
 * Base class for UI effects that play a show and a disappear animation after an optional delay.
 * Subclasses override show and disAppear and call showEnd and disAppearEnd to raise the matching
 * events. Calling DisAppearUI broadcasts one event that makes every enabled effect with
 * showDisAppearEffect set start its disappear, each after its own disappearDelay.
 */
using System;
using System.Collections;
using UnityEngine;

public class Effect : MonoBehaviour{
	public const String EVENT_UI_DISAPPEAR_EFFECT = "event_ui_disappear_effect";
	public Transform effectTarget;
	public float delay;
	public float disappearDelay;
	public bool autoShow = true;
	public bool showDisAppearEffect = true;

	public event Action OnShowEnd;
	public event Action OnDisAppearEnd;
	/// <summary>
	/// The listener exists only while the component is enabled, so disabled effects ignore the
	/// global disappear event.
	/// </summary>
	protected virtual void OnEnable() {
		Messenger.AddListener(EVENT_UI_DISAPPEAR_EFFECT, OnDisAppear);
	}

	protected virtual void OnDisable() {
		Messenger.RemoveListener(EVENT_UI_DISAPPEAR_EFFECT, OnDisAppear);
	}

	public static void DisAppearUI() {
		Messenger.DispatchEvent(EVENT_UI_DISAPPEAR_EFFECT);
	}

	private void OnDisAppear() {
		if(!showDisAppearEffect) {
			return;
		}
		delayDisAppear(disappearDelay);
	}
	// Use this for initialization
	protected virtual void Start (){
	}

	public virtual void show(){

	}

	public void delayShow(float time) {
		// Delays of 0.01 s or less run show at once. A longer delay starts the coroutine only when
		// the component is active and enabled; otherwise nothing happens.
		if( time > 0.01 ) {
			if(isActiveAndEnabled) {
				StartCoroutine(doDelayShow(time));
			}
		} else {
			show();
		}
	}
	IEnumerator doDelayShow(float time) {
		yield return new WaitForSeconds(time);
		show();
	}
	
	public virtual void disAppear() {
	}

	/// <summary>
	/// Uses the same 0.01 s threshold as delayShow, but does not check whether the component is
	/// active before starting the coroutine.
	/// </summary>
	public void delayDisAppear(float time) {
		if(time > 0.01) {
			StartCoroutine(doDelayDisAppear(time));
		} else {
			disAppear();
		}
	}

	IEnumerator doDelayDisAppear(float time) {
		yield return new WaitForSeconds(time);
		disAppear();
	}

	protected void showEnd() {
		if(OnShowEnd != null) {
			OnShowEnd();
		}
	}
	protected void disAppearEnd() {
		if(OnDisAppearEnd != null) {
			OnDisAppearEnd();
		}
	}

}
