using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A clear full-screen image on top of the UI that catches every touch while it stands. Only one
/// stands at a time: Show while one stands keeps it, and one Remove takes it away.
/// </summary>
public class BlockLayer : MonoBehaviour {
	private static BlockLayer m_current;

	public static void Show( string name ) {
		if( m_current != null ) {
			return;
		}
		GameObject go = new GameObject( name, typeof( RectTransform ) );
		GameObject canvas = GameObject.Find( "/Canvas" );
		RectTransform rt = go.GetComponent<RectTransform>();
		if( canvas != null ) {
			rt.SetParent( canvas.transform );
			// Last child, so it is drawn over and hit before everything else on the canvas.
			rt.SetAsLastSibling();
		}
		rt.localScale = Vector3.one;
		rt.localPosition = Vector3.zero;
		// Stretched over the parent and a screen larger than it, so no edge is left uncovered.
		rt.anchorMin = Vector2.zero;
		rt.anchorMax = Vector2.one;
		rt.sizeDelta = new Vector2( Screen.width, Screen.height );

		Image image = go.AddComponent<Image>();
		image.color = Color.clear;
		image.raycastTarget = true;

		m_current = go.AddComponent<BlockLayer>();
	}

	public static void Remove( float delay = 0 ) {
		if( m_current == null ) {
			return;
		}
		BlockLayer layer = m_current;
		if( delay > 0 ) {
			layer.StartCoroutine( layer.DelayRemove( delay ) );
		} else {
			layer.Close();
		}
	}

	IEnumerator DelayRemove( float delay ) {
		yield return new WaitForSeconds( delay );
		Close();
	}

	void Close() {
		// Cleared at once, because Destroy takes effect only at the end of the frame and a Show in
		// the same frame must build a new layer.
		if( m_current == this ) {
			m_current = null;
		}
		Destroy( gameObject );
	}
}
