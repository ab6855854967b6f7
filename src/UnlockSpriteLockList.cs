/*
 * While enabled, listens on the Messenger event named by unlockEventName and calls Unlock(false)
 * on every direct child that carries a SpriteTouchLock. OnDisable removes the listener that
 * OnEnable added.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnlockSpriteLockList : MonoBehaviour {

	public string unlockEventName = GameManager.EVENT_UNLOCK_LEVEL;

	// Use this for initialization
	void Start () {
	
	}

	void OnEnable()
	{
		Messenger.AddListener(unlockEventName, OnUnlockEvent);
	}

	void OnDisable()
	{
		Messenger.RemoveListener(unlockEventName, OnUnlockEvent);
	}

	//解锁场景交互物体  || 声音
	void OnUnlockEvent()
	{
		// Only direct children are visited, so deeper descendants are not unlocked.
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform child = transform.GetChild(i);
			SpriteTouchLock spriteLock = child.GetComponent<SpriteTouchLock> ();
			if (spriteLock != null)
			{
				spriteLock.Unlock(false);
			}
		}
	}
}
