/*
 * While enabled, listens for GameManager's unlock-content event and calls Unlock(false) on every
 * direct child that carries a ToolIconButton. OnDisable removes the listener that OnEnable added.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnlockToolIconList : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	void OnEnable()
	{
		Messenger.AddListener(GameManager.EVENT_UNLOCK_CONTENT, OnUnlockContents);
	}
	
	void OnDisable()
	{
		Messenger.RemoveListener(GameManager.EVENT_UNLOCK_CONTENT, OnUnlockContents);
	}

	//解锁
	void OnUnlockContents()
	{
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform child = transform.GetChild(i);
			ToolIconButton toolIcon = child.GetComponent<ToolIconButton> ();
			if (toolIcon != null)
			{
				toolIcon.Unlock(false);
			}
		}
	}
}
