using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class BandageDrag : MonoBehaviour {

	SpriteMask maskDisplay;
	float totalMoveX;													//纱布移动的距离

	public event Action OnFinished;										//拖动到一定距离后回调
	/// <summary>
	/// Finish fires once the summed drag passes this value in its direction: below it when it is
	/// negative (the default -1, a leftward drag), above it otherwise.
	/// </summary>
	public float targetMoveDistanceX = -1;								//拖动距离  负为左移 正为右移

	private bool _isDown;
	private Vector3 _touchPrevPos;

	// Use this for initialization
	void Start ()
	{
		maskDisplay = GetComponentInParent<SpriteMask>();
	}

	public void OnDown()
	{
		_isDown = true;
		_touchPrevPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
	}

	public void OnUp()
	{
		_isDown = false;
	}

	public void OnMove()
	{
		if (!_isDown)
			return;

		Vector3 curTouchPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		Vector3 touchDelta =  curTouchPos - _touchPrevPos;

		//纱布移动
		transform.DOLocalMoveX(touchDelta.x, Time.deltaTime).SetRelative();
		_touchPrevPos = curTouchPos;

		//蒙版
		Rect newMask = maskDisplay.maskSize;
		// Mask width grows by the same delta as the bandage moves, keeping the reveal in step with
		// it.
		newMask.width += touchDelta.x;
		DOTween.To(() => maskDisplay.maskSize, (Rect sz) => maskDisplay.maskSize = sz, newMask, Time.deltaTime);

		//回调
		totalMoveX += touchDelta.x;
		// Fires on every move after the threshold is passed, not only once.
		if ((targetMoveDistanceX < 0 ? totalMoveX < targetMoveDistanceX : totalMoveX > targetMoveDistanceX) && OnFinished != null)
		{
			OnFinished();
		}
	}
}
