/*
 * Shows a modal yes/no popup and reports the player's choice through a callback. Create loads the
 * AlertPopUp prefab, puts it under the root Canvas and returns its controller. Show sets the text,
 * sends the popup and pause events, fades the mask in and grows the panel. Either button stores
 * the result and calls Close, which locks input, plays the exit animation and only then sends
 * resume, calls the callbacks, and destroys the popup.
 */
using UnityEngine;
using DG.Tweening;
using System;

using UnityEngine.UI;

public class AlertPopUpController : MonoBehaviour {

	public static AlertPopUpController instance;
	public Image mask;
	public RectTransform container;
	public Text txtInfo;

	void Awake(){
		instance = this;

		// Mask alpha and panel scale start at zero so Show animates from hidden.
		Color maskColor= mask.color;
		maskColor.a = 0;
		mask.color = maskColor;
		container.localScale = Vector3.zero;
	}

	public event Action<bool> OnCallBack;
	private bool m_result;
	/// <summary>
	/// hiển thị pop up, kết quả trả về xác định bởi việc click vào button OK hay không, callback nếu cần
	/// </summary>
	/// <param name="info"> THÔNG TIN</param>
	/// <param name="callBack">callback</param>
	public void Show(string info, Action<bool> callBack)
	{
		// Null or empty info keeps whatever text the prefab already has.
		if (!string.IsNullOrEmpty(info))
		{
			txtInfo.text = info;
		}

		Messenger.DispatchEvent ("event_popup");
		Messenger.DispatchEvent (Director.EVENT_PAUSE);

		container.localScale = Vector3.zero;
		// Subscribed with +=, so callbacks from repeated Show calls all run once on close.
		OnCallBack += callBack;
		mask.DOFade (0.5f, 0.25f);

		AudioManager.Instance.PlaySoundEffect("UI/pop_up_open", 1f, 0.5f);

		container.DOScale (Vector3.one, 0.7f).SetEase (Ease.OutQuart).SetDelay (0.5f);

	}


	public void OnClickYES()
	{

		// Close sets enabled false, so a second click during the exit animation is ignored.
		if (this.enabled) {
			
			AudioManager.Instance.PlaySoundEffect ("UI/button_common", 1f, 0f);

			m_result = true;
			Close ();
		}

	}

	public void OnClickNO()
	{
		if (this.enabled) {
			
			AudioManager.Instance.PlaySoundEffect ("UI/button_common", 1f, 0f);

			m_result = false;
			Close ();
		}
	}



	private void Close()
	{
		this.enabled = false;
		Button[] btns = this.GetComponentsInChildren<Button> ();
		foreach (Button btn in btns) {
			btn.enabled = false;
		}

		AudioManager.Instance.PlaySoundEffect ("UI/pop_up_close", 1f, 0.5f);

		container.DOScale (0, 0.7f).SetDelay (0.5f).SetEase (Ease.InQuart);
		// The mask fade ends at 1.3 s (1 s delay + 0.3 s), after the panel shrink ends at 1.2 s
		// (0.5 + 0.7), so the callback sees a closed popup.
		mask.DOFade (0, 0.3f).SetDelay (1).OnComplete (() => {

			Messenger.DispatchEvent(Director.EVENT_RESUME);

			if (OnCallBack!=null)
			OnCallBack (m_result);

			OnCallBack = null;


			Destroy (gameObject);

		});

	}
	public static AlertPopUpController Create()
	{
		RectTransform _prefab = Resources.Load<RectTransform> ("AlertPopUp");
		if (_prefab) {
			RectTransform pop = Instantiate (_prefab);
			pop.SetParent (GameObject.Find ("/Canvas").transform);
			pop.localScale = Vector3.one;
			pop.localPosition = Vector3.zero;
			return pop.GetComponent<AlertPopUpController> ();
		} else {
			// Callers get null when no prefab named AlertPopUp exists in Resources.
			return null;
		}
	}

	void OnDestroy()
	{
		instance = null;
	}

}
