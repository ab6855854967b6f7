using UnityEngine;

/// <summary>
/// Where the game's loose files live.
/// </summary>
public class ResManager {
	/// <summary>
	/// URL prefix of the streaming assets folder, ending in "/", so a relative path can be added
	/// to it and handed to WWW.
	/// </summary>
	public static string streamingAssetPath {
		get {
			return "file://" + Application.streamingAssetsPath + "/";
		}
	}
}
