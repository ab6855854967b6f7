using UnityEngine;
using UnityEngine.UI;

public class UnlockToolIconList : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	void OnEnable()
	{
		Messenger.AddListener("event_unlock_content", OnUnlockContents);
	}
	
	void OnDisable()
	{
		Messenger.RemoveListener("event_unlock_content", OnUnlockContents);
	}

	//解锁
	void OnUnlockContents()
	{
		// Only direct children with a ToolIconButton are unlocked; other children are skipped.
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform m_tar = transform.GetChild(i);
			ToolIconButton m_sprLock = m_tar.GetComponent<ToolIconButton> ();
			if (m_sprLock != null)
			{
				m_sprLock.Unlock(false);
			}
		}
	}
}
