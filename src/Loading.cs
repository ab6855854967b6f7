using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The loading screen between scenes. It stands over both scenes: it loads the next scene after a
/// delay and takes itself away nextDelay seconds after the load. current is set while it stands.
/// </summary>
public class Loading : MonoBehaviour {
	public static Loading current;

	/// <summary>
	/// Set by the launch page for the first loading of the game.
	/// </summary>
	public bool isLaunchLoading;

	/// <summary>
	/// Seconds the screen stays after the scene load, while the new scene sets itself up.
	/// </summary>
	public float nextDelay = 1f;

	private string _sceneName;
	private float _delay;

	/// <summary>
	/// Uses the "Loading" prefab from Resources when there is one, otherwise a plain object.
	/// </summary>
	public static Loading Create( string sceneName, float delay ) {
		GameObject prefab = Resources.Load<GameObject>( "Loading" );
		GameObject go = prefab != null ? Instantiate( prefab ) : new GameObject();
		go.name = "Loading";
		Loading loading = go.GetComponent<Loading>();
		if( loading == null ) {
			loading = go.AddComponent<Loading>();
		}
		loading._sceneName = sceneName;
		loading._delay = delay;
		DontDestroyOnLoad( go );
		current = loading;
		return loading;
	}

	// A coroutine from Start, so isLaunchLoading and nextDelay set right after Create are in
	// place before it runs.
	IEnumerator Start() {
		yield return new WaitForSeconds( _delay );
		SceneManager.LoadScene( _sceneName );
		yield return new WaitForSeconds( nextDelay );
		if( current == this ) {
			current = null;
		}
		Destroy( gameObject );
	}
}
