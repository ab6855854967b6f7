/*
 * Inspector-driven setup that runs in edit mode. Setting startCheck gathers every UGUIDrag as a
 * tool and every Collider2D as a target. Setting startSetupToolsTarget then gives each tool the
 * colliders whose names contain its entered target name. Each flag clears itself when its step
 * runs, so every tick of an inspector box runs that step once. The check must run before setup so
 * that the tool, name and target arrays exist and line up.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
[ExecuteInEditMode]
public  class ToolTargetSetting : MonoBehaviour {

	//-----------------check
	public bool startCheck;

	public GameObject[] targets;
	public GameObject[] tools;

	public string[] toolTargetNames;
	public string[] checkedToolTargetNames;


	//--------------------
	public bool startSetupToolsTarget;
	/// <summary>
	/// Maps each collider name to how many extra colliders share it, so a name used by three
	/// colliders maps to 2.
	/// </summary>
	public  Dictionary<string, int> toolTarget = new Dictionary<string, int>();

	void Start() {
		this.name = "[" + "ToolTargetSetting" + "]";
	}

	void StartCheck() {
		startCheck = false;
		// Tools are gathered before targets.
		StartCheckTools();

		StartCheckTargets();
	}
	void StartCheckTargets() {
		//用于统计哪些目标是重复的
		var targetCheck = FindObjectsOfType<Collider2D>();

		// The targets array keeps the same order as the colliders that FindObjectsOfType returned.
		targets = new GameObject[targetCheck.Length];
		toolTarget.Clear();

		foreach( var item in targetCheck ) {
			string colliderName = item.name;
			string fName = item.transform.parent ? item.transform.parent.name : null;

			int count = 0;
			if( toolTarget.ContainsKey( colliderName ) ) {
				count = toolTarget[colliderName];
				toolTarget[colliderName] = ++count;
			} else {
				// The first collider with a name counts as 0, and each later one with that name
				// adds 1.
				toolTarget.Add( colliderName, count );
			}
		}
		checkedToolTargetNames = toolTarget.Keys.ToArray();

		for( int i = 0; i < targets.Length; i++ ) {
			targets[i] = targetCheck[i].gameObject;
		}
	}
	void StartCheckTools() {
		var toolsCheck = FindObjectsOfType<UGUIDrag>();

		// Names entered earlier are kept with their tools.
		GameObject[] oldTools = tools;
		// The old arrays are saved so names entered earlier can be matched back to the same tool
		// objects after the rebuild.
		string[] oldNames = toolTargetNames;
		toolTargetNames = new string[toolsCheck.Length];
		tools = new GameObject[toolsCheck.Length];
		foreach( var item in toolsCheck ) {
			//通过Parent的Image图片将图片名称读取进去
			string fName = item.transform.parent ? item.transform.parent.name : null;

		}

		for( int i = 0; i < tools.Length; i++ ) {
			tools[i] = toolsCheck[i].gameObject;
			// An index is taken from the old tools array only when the old names array also covers
			// it; new tools are left with a null name.
			int oldIndex = oldTools == null || oldNames == null ? -1 : System.Array.IndexOf( oldTools, tools[i] );
			if( oldIndex >= 0 && oldIndex < oldNames.Length ) {
				toolTargetNames[i] = oldNames[oldIndex];
			}
		}
	}

	void StartSetupToolTarget() {
		startSetupToolsTarget = false;
		//遍历所有工具
		for( int i = 0; i < tools.Length; i++ ) {
			var tool = tools[i].GetComponent<CollisionTriggerTool>();
			string targetName = toolTargetNames[i];

			// Names left empty are skipped.
			if( tool != null && !string.IsNullOrEmpty( targetName ) ) {
				var colliders = new List<Collider2D>();
				var tips = new List<Transform>();

				//遍历所有目标
				foreach( var item in targets ) {
					//如果名字一样，则为目标
					if( item.name == targetName || item.name.Contains( targetName ) ) {
						colliders.Add( item.GetComponent<Collider2D>() );

						//箭头
						Transform arrow = item.transform.Find( "Arrow" );
						if( arrow != null ) {
							tips.Add( arrow );
						}
					}
				}

				// The tool's collider and tip arrays are replaced entirely, not added to.
				tool.colliders = colliders.ToArray();
				tool.draggingTips = tips.ToArray();

				tool.startDragVoice = null;
			}
		}

		UnityEngine.Debug.Log( "Target设置完成!" );
	}

	/// <summary>
	/// Update also runs in the editor under ExecuteInEditMode, which is how the inspector flags
	/// trigger these steps.
	/// </summary>
	void Update() {
		//用于CommonTooling里面的自动设置按钮实现
		if( startCheck ) {
			StartCheck();

		}
		if( startSetupToolsTarget ) {
			StartSetupToolTarget();
		}
	}


}
