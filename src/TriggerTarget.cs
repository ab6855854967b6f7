/*
 * Passes each 2D trigger entry on to subscribers of the OnTriggerEnter event.
 */
using UnityEngine;

public class TriggerTarget : MonoBehaviour {

	public event System.Action<Collider2D> OnTriggerEnter;
	void OnTriggerEnter2D( Collider2D col ) {
		if( OnTriggerEnter != null ) {
			OnTriggerEnter( col );
		}
	}
}
