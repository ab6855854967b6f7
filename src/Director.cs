using UnityEngine;

public abstract class Director : MonoBehaviour{
	public static string EVENT_PAUSE = "DIRECTOR_ON_PAUSE_EVENT";
	public static string EVENT_RESUME = "DIRECTOR_ON_RESUME_EVENT";

	/// <summary>
	/// Counts nested pauses; only the first pause and the matching last resume reach subclasses.
	/// </summary>
	private int _pauseCount = 0;

	protected virtual void OnEnable() {
		Messenger.AddListener(EVENT_PAUSE, _OnPause);
		Messenger.AddListener(EVENT_RESUME, _OnResume);
	}

	protected virtual void OnDisable() {
		Messenger.RemoveListener(EVENT_PAUSE, _OnPause);
		Messenger.RemoveListener(EVENT_RESUME, _OnResume);
	}

	private void _OnPause() {
		if(_pauseCount++ == 0) {
			OnPause();
		}
	}

	private void _OnResume() {
		// A resume with no pause before it (the director was enabled while paused) is ignored.
		if(_pauseCount > 0 && --_pauseCount == 0) {
			OnResume();
		}
	}

	private void OnPause() {
		OnDirectorPause();
	}

	private void OnResume() {
		OnDirectorResume();
	}

	public abstract void OnDirectorPause();
	public abstract void OnDirectorResume();

	// Update is called once per frame
	void Update () {
	}
}
