using UnityEngine;

/// <summary>
/// Singleton that lives across scene loads; the game's bridge to the platform: purchases that
/// change the game's behaviour and leaving the app.
/// </summary>
public class PluginManager : MonoBehaviour {
	private static PluginManager m_instance;

	public static PluginManager Instance {
		get {
			if( m_instance == null ) {
				var ins = new GameObject();
				return ins.AddComponent<PluginManager>();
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
		this.name = "[" + "PluginManager" + "]";

		m_instance = this;

		DontDestroyOnLoad(this.gameObject);
	}

	/// <summary>
	/// True once ad removal was bought, on its own or with the full version; saved under the
	/// store's product id as the other purchases are.
	/// </summary>
	public bool IsAdRemovedByIAP {
		get {
			return PlayerPrefs.GetInt( UnlockManager.no_ads, 0 ) == 1 || PlayerPrefs.GetInt( UnlockManager.full_version, 0 ) == 1;
		}
	}

	public void QuitGame() {
		Application.Quit();
	}
}
