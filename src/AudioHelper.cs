using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Singleton that plays the story's voices and sound effects on its own object, so destroying that
/// object ends all of the story's audio at once. A voice with text shows the text in the scene's
/// BottomText while it plays.
/// </summary>
public class AudioHelper : MonoBehaviour {
	private static AudioHelper m_instance;
	/// <summary>Counts the voices with text; only the latest one calls back, as it owns the text bar.</summary>
	private int m_textVoice;

	public static AudioHelper Instance {
		get {
			if( m_instance == null ) {
				var ins = new GameObject();
				return ins.AddComponent<AudioHelper>();
			} else {
				return m_instance;
			}
		}
	}

	void Awake() {
		if( m_instance != null ) {
			Destroy(this.gameObject);
			return;
		}
		this.name = "[" + "AudioHelper" + "]";

		m_instance = this;

		DontDestroyOnLoad(this.gameObject);
	}

	/// <summary>
	/// Plays the clip once after delay seconds and returns its length; a missing clip plays
	/// nothing and gives 0.
	/// </summary>
	public float PlaySoundEffect( string path, float volume, float delay = 0f ) {
		AudioClip clip = Resources.Load<AudioClip>( path );
		if( clip == null ) {
			Debug.LogWarning( "AudioHelper: no clip at " + path );
			return 0f;
		}
		AudioSource source = gameObject.AddComponent<AudioSource>();
		source.clip = clip;
		source.volume = volume;
		source.PlayDelayed( delay );
		StartCoroutine( DelayCallBack( delay + clip.length, () => {
			Destroy( source );
		} ) );
		return clip.length;
	}

	/// <summary>
	/// Plays the voice now with its text in the BottomText, on the right when rightSide, and runs
	/// onDone when the voice ends (on the next frame for a missing clip), unless a newer voice with
	/// text has started by then. Returns the voice's length.
	/// </summary>
	public float PlaySoundEffectWithText( string path, string text, bool rightSide, Action onDone ) {
		float length = PlaySoundEffect( path, 1f );
		// The text bar may be hidden between lines, so inactive objects are searched too.
		BottomText bottomText = FindObjectOfType<BottomText>( true );
		bottomText.ShowText( text, rightSide );
		int voice = ++m_textVoice;
		StartCoroutine( DelayCallBack( length, () => {
			if( voice == m_textVoice ) {
				onDone();
			}
		} ) );
		return length;
	}

	IEnumerator DelayCallBack( float time, Action callBack ) {
		yield return new WaitForSeconds( time );
		callBack();
	}
}
