using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Singleton that lives across scene loads and plays the game's sounds from Resources. Each sound
/// effect gets its own AudioSource for as long as it lasts; each music track keeps one AudioSource
/// keyed by its path, so several tracks can play and each is stopped by its path.
/// </summary>
public class AudioManager : MonoBehaviour {
	private static AudioManager m_instance;

	public static AudioManager Instance {
		get {
			if( m_instance == null ) {
				var ins = new GameObject();
				return ins.AddComponent<AudioManager>();
			} else {
				return m_instance;
			}
		}
	}

	/// <summary>
	/// Scales every music volume; set at launch.
	/// </summary>
	public float bgMusicVolume = 1.0f;

	private Dictionary<AudioSource, string> _effects = new Dictionary<AudioSource, string>();
	private Dictionary<string, AudioSource> _musics = new Dictionary<string, AudioSource>();

	void Awake() {
		if( m_instance != null ) {
			Destroy(this.gameObject);
			return;
		}
		this.name = "[" + "AudioManager" + "]";

		m_instance = this;

		DontDestroyOnLoad(this.gameObject);
	}

	/// <summary>
	/// Plays the clip once after delay seconds and returns its length; a missing clip plays
	/// nothing and counts as length 0.
	/// </summary>
	public float PlaySoundEffect( string path, float volume = 1.0f, float delay = 0f ) {
		AudioClip clip = LoadClip( path );
		if( clip == null ) {
			return 0f;
		}
		AudioSource source = gameObject.AddComponent<AudioSource>();
		source.clip = clip;
		source.volume = volume;
		source.loop = false;
		source.PlayDelayed( delay );
		_effects.Add( source, path );
		StartCoroutine( RemoveEffect( source, delay + clip.length ) );
		return clip.length;
	}

	/// <summary>
	/// callBack runs when the clip has played to its end (at once after delay for a missing clip).
	/// </summary>
	public void PlaySoundEffectWithCallBack( string path, float volume, float delay, Action callBack ) {
		float length = PlaySoundEffect( path, volume, delay );
		StartCoroutine( DelayCallBack( delay + length, callBack ) );
	}

	/// <summary>
	/// Music of the same path that is playing goes on unless restart is set, which plays it again
	/// from the start.
	/// </summary>
	public void PlayMusic( string path, float volume, bool loop = true, bool restart = false ) {
		AudioSource source;
		if( !_musics.TryGetValue( path, out source ) ) {
			AudioClip clip = LoadClip( path );
			if( clip == null ) {
				return;
			}
			source = gameObject.AddComponent<AudioSource>();
			source.clip = clip;
			_musics.Add( path, source );
		}
		source.volume = volume * bgMusicVolume;
		source.loop = loop;
		if( restart || !source.isPlaying ) {
			source.Play();
		}
	}

	public void StopMusicByPath( string path ) {
		AudioSource source;
		if( _musics.TryGetValue( path, out source ) ) {
			source.Stop();
		}
	}

	/// <summary>
	/// Stops every sound effect of that path, those still waiting for their delay included.
	/// </summary>
	public void StopSoundEffect( string path ) {
		foreach( KeyValuePair<AudioSource, string> effect in _effects ) {
			if( effect.Value == path ) {
				effect.Key.Stop();
			}
		}
	}

	/// <summary>
	/// Stops every sound effect, and the music too when stopMusic is set.
	/// </summary>
	public void StopAll( bool stopMusic ) {
		foreach( AudioSource source in _effects.Keys ) {
			source.Stop();
		}
		if( stopMusic ) {
			foreach( AudioSource source in _musics.Values ) {
				source.Stop();
			}
		}
	}

	private AudioClip LoadClip( string path ) {
		AudioClip clip = Resources.Load<AudioClip>( path );
		if( clip == null ) {
			Debug.LogWarning( "AudioManager: no clip at " + path );
		}
		return clip;
	}

	IEnumerator RemoveEffect( AudioSource source, float time ) {
		yield return new WaitForSeconds( time );
		_effects.Remove( source );
		Destroy( source );
	}

	IEnumerator DelayCallBack( float time, Action callBack ) {
		yield return new WaitForSeconds( time );
		callBack();
	}
}
