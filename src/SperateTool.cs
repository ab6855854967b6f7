/*
 * Drives two halves, left and right, with DOTween. OnPick and OnPut set their rotations,
 * OnMoveToTarget and OnUse spread them apart by relative X offsets and call back when the right
 * half's tween ends, and OnReset undoes the offsets.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class SperateTool : MonoBehaviour {

	public RectTransform left;
	public RectTransform right;

	// Use this for initialization
	void Start () {
	
	}

	public void OnPick()
	{
		left.DOLocalRotate(new Vector3 (0, 0, 0), 0.5f);
		right.DOLocalRotate(new Vector3 (0, 0, 180), 0.5f);
	}

	public void OnPut()
	{
		left.DOLocalRotate(new Vector3 (0, 0, 123.5f), 0.5f);
		right.DOLocalRotate(new Vector3 (0, 0, 55.7f), 0.5f);
	}

	public void OnMoveToTarget(Action callBack)
	{
		left.DOAnchorPosX(-38, 0.5f).SetRelative();
		right.DOAnchorPosX(38, 0.5f).SetRelative().OnComplete(()=>
		{
			callBack();
		});
	}

	public void OnUse(Action callBack)
	{
		left.DOAnchorPosX(-80, 2.5f).SetRelative();
		right.DOAnchorPosX(80, 2.5f).SetRelative().OnComplete(()=>
		{
			callBack();
		});
	}

	public void OnReset()
	{
		// The 118 is 38 plus 80, so this returns the halves to place after one OnMoveToTarget
		// followed by one OnUse.
		left.DOAnchorPosX(118, 0.5f).SetRelative();
		right.DOAnchorPosX(-118, 0.5f).SetRelative();
		left.DOLocalRotate(new Vector3 (0, 0, 123.5f), 0.5f);
		right.DOLocalRotate(new Vector3 (0, 0, 55.7f), 0.5f);
	}
}
