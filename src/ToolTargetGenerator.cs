/*
 * Edit-mode component that holds a target, a template and a list of names to fill in, and renames
 * its GameObject on start.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class ToolTargetGenerator : MonoBehaviour {

	[Header("【以下需要赋值】")]
	public Transform targetTransform;
	public Transform targetTemplate;
	public string[] targetNames;

	[Space]
	[Header("【以下自动查找】")]
	public List<Transform> targetFind;

	List<Transform> lastTargetSetCache = new List<Transform>();

	void Start() {
		this.name = "[" + "ToolTargetGenerator" + "]";
	}

}
