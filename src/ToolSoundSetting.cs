/*
 * Edit-mode data holder that lists tools and their per-tool settings: a name, voice and drag sound
 * clips or paths, and a locked flag. It also gives its GameObject a bracketed name.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class ToolSoundSetting : MonoBehaviour {

	[Space]
	public Transform[] searchParents;

	[Space]
	public Sprite adLockSprite;

	[Space]
	string toolPickClipPath = "UI/tools_picked";

	[Space]
	public List<CollisionTriggerTool> tools = new List<CollisionTriggerTool>();
	/// <summary>
	/// Each ToolData entry links a tool to its sound clips and paths.
	/// </summary>
	public List<ToolData> toolDatas = new List<ToolData>();

	[System.Serializable]
	public class ToolData{
		public string toolName;
		public CollisionTriggerTool tool;
		[Header("【人声】")]
		public AudioClip pickVoClip;
		public string pickVoPath;
		[Header("【工具拖动中音效】")]
		public AudioClip dragingClip;
		public string dragingSoundPath;
		[HideInInspector]
		public AudioClip startDragClip;
		[HideInInspector]
		public string startDragSoundPath;
		public bool locked = false;
	}

	void Start() {
		this.name = "[" + "ToolSoundSetting" + "]";
	}
}
