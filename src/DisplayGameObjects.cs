using UnityEngine;

public class DisplayGameObjects {
	/// <summary>
	/// Position of the object among its siblings, counted from 0.
	/// </summary>
	public static int GetIndexInParent( GameObject go ) {
		return go.transform.GetSiblingIndex();
	}
}
