using UnityEngine;

/// <summary>
/// Access to the Android side of the game.
/// </summary>
public class AndroidHelper {
	/// <summary>
	/// Java class of the in-app purchase manager; its static "platformCode" names the store the
	/// build was made for (32 = Google Play, anything else = Amazon).
	/// </summary>
	public const string IAP_MANAGER_CLASS = "com.iap.IapManager";

	public static AndroidJavaObject getIapManagerAndroidObject() {
		return new AndroidJavaClass( IAP_MANAGER_CLASS );
	}
}
