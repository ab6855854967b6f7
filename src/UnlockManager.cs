/* 维护解锁系统 */

using System;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// A lazily created singleton over PlayerPrefs. It is a plain class rather than a component, so
/// every flag it checks lives in saved keys.
/// </summary>
public class UnlockManager {
	private static UnlockManager m_instance;

	public static UnlockManager instance {
		get {
			if (m_instance == null) {
				m_instance = new UnlockManager();
			}

			return m_instance;
		}
	}

	public static string downloadLink = string.Empty;

    /// <summary>
    /// Init loads this from CurrentLv, and changes persist only through SaveCurrentlv or
    /// ResetMapLevel.
    /// </summary>
    public static int currentLv = 1;

    /// <summary>
    /// These four strings are PlayerPrefs key names, not flags. LaunchPageManager replaces them
    /// with store product ids, and a stored 1 under a key means that product was bought.
    /// </summary>
    public static string full_version = "full_version";

    public static string all_content = "all_content";

    public static string all_level = "all_level";

    public static string no_ads = "no_ads";

    public const string Level1 = "Level1";

    public const string Level2 = "Level2";

    public const string Level3 = "Level3";

    public const string Level4 = "Level4";

    public const string Level5 = "Level5";

    public const string Level6 = "Level6";

    public void Init() {
        // Falls back to level 1 when nothing has been saved.
        currentLv = PlayerPrefs.GetInt("CurrentLv",1);
    }

    public void SaveCurrentlv() {
        PlayerPrefs.SetInt("CurrentLv",currentLv);
        PlayerPrefs.Save();
    }

	public int GetUnlockMapLevel()
	{
		//如果没有设置过，则默认为1，地表天气
		return PlayerPrefs.GetInt("UnlockMapLevel", 1);
	}
	
	/// <summary>
	/// Only raises the saved level: with 3 stored, passing 2 leaves it at 3, while passing 5 stores
	/// 5.
	/// </summary>
	public void SetMapLevel(int value)
	{
		//如果此次存档值大于原始存档，则进度+1
		if(GetUnlockMapLevel() < value)
		{
			PlayerPrefs.SetInt("UnlockMapLevel", value);
			PlayerPrefs.Save();
		}
	}
	
	/// <summary>
	/// 重置地图Level进度
	/// </summary>
	public void ResetMapLevel()
	{
		// Purchase flags, video timestamps, rate_us and the completion count are left untouched.
		PlayerPrefs.SetInt("UnlockMapLevel", 1);
        currentLv = 1;
        PlayerPrefs.SetInt("CurrentLv",currentLv);
        PlayerPrefs.Save();
	}

	/// <summary>
	/// 获取Iap virtual produce： Full version 的解锁状态
	/// </summary>
	/// <returns></returns>
	public bool GetUnlockFullVersion()
	{
		if (PlayerPrefs.GetInt(full_version, 0) == 1) return true;

		// Owning all_content and all_level together with a purchased ad removal also counts as
		// full version.
		if (PlayerPrefs.GetInt(all_content, 0) == 1 &&
			PlayerPrefs.GetInt(all_level, 0) == 1 &&
			PluginManager.Instance.IsAdRemovedByIAP)
			return true;

		return false;
	}

	/// <summary>
	/// 保存Iap virtual produce： Full version 的解锁状态
	/// </summary>
	/// <returns></returns>
	public void SaveUnlockFullVersion()
	{
		PlayerPrefs.SetInt(full_version, 1);
		PlayerPrefs.Save();

		// Buying the full version also raises the unlocked map level to 6.
		SetMapLevel (6);
	}

	public bool GetUnlockAllContent()
	{
		if (PlayerPrefs.GetInt(full_version, 0) == 1) return true;
		if (PlayerPrefs.GetInt(all_content, 0) == 1) return true;
		return false;
	}
	
	public void SaveUnlockAllContent()
	{
		PlayerPrefs.SetInt(all_content, 1);
		PlayerPrefs.Save();
	}

	public bool GetUnlockAllLevel()
	{
		if (PlayerPrefs.GetInt(full_version, 0) == 1) return true;
		if (PlayerPrefs.GetInt(all_level, 0) == 1) return true;
		return false;
	}
	
	public void SaveUnlockAllLevel()
	{
		PlayerPrefs.SetInt(all_level, 1);
		PlayerPrefs.Save();
		SetMapLevel (6);
	}

	public bool GetMapSceneUnlockStatus(string id)
	{
		//非视频方式解锁
		if (GetUnlockFullVersion()) return true;
		if (GetUnlockAllLevel()) return true;
		// Without a purchase, a scene is open once any positive value is stored under its id.
		return PlayerPrefs.GetInt(id, 0) > 0;
	}

	public void SaveMapSceneUnlocked(string id)
	{
		PlayerPrefs.SetInt(id, 1);
		PlayerPrefs.Save();
	}

	public bool GetSideIconUnlockStatus(ToolIconButton icon)
	{
		//非视频方式解锁
		if (PlayerPrefs.GetInt(full_version, 0) == 1) return true;
		// Each purchase type opens only the icons tagged with the matching shop type.
		if (icon.iapShopType == IapPopUp.IapShopType.Full_Decora && PlayerPrefs.GetInt(all_content, 0) == 1) return true;
		if (icon.iapShopType == IapPopUp.IapShopType.Full_Level && PlayerPrefs.GetInt(all_level, 0) == 1) return true;
		//视频解锁时效性判定
		if (icon.lockType == ToolIconButton.LockType.Video)
		{
			if (!string.IsNullOrEmpty(icon.id) && PlayerPrefs.HasKey(icon.id))
			{
				// The key holds DateTime.Now.Ticks as a string, written by the matching Save
				// method.
				long lastSaveTime = long.Parse(PlayerPrefs.GetString(icon.id));
				// Ticks are 100 ns, so multiplying by 1e-7 gives seconds and dividing by 3600
				// gives hours. If the icon was saved 12 hours ago, the difference is 4.32e11
				// ticks, which gives 12, under 24, so the icon stays unlocked.
				float durationInSeconds = (System.DateTime.Now.Ticks - lastSaveTime) * 1.0f * 1e-7f / 3600f;
				if (durationInSeconds < 24)
					return true;
			}
		}
		return false;
	}

	//Sprite
    public bool GetSpriteUnlockStatus(SpriteTouchLock icon)
    {
        //非视频方式解锁
        if (PlayerPrefs.GetInt(full_version, 0) == 1) return true;
        if (icon.iapShopType == IapPopUp.IapShopType.Full_Decora && PlayerPrefs.GetInt(all_content, 0) == 1) return true;
        if (icon.iapShopType == IapPopUp.IapShopType.Full_Level && PlayerPrefs.GetInt(all_level, 0) == 1) return true;
        //视频解锁时效性判定
        if (icon.lockType == SpriteTouchLock.LockType.Video)
        {
            if (!string.IsNullOrEmpty(icon.id) && PlayerPrefs.HasKey(icon.id))
            {
                // Uses the same 24-hour window as side icons, read from the tick string that
                // SaveSpriteIconUnlock stores.
                long lastSaveTime = long.Parse(PlayerPrefs.GetString(icon.id));
                float durationInSeconds = (System.DateTime.Now.Ticks - lastSaveTime) * 1.0f * 1e-7f / 3600f;
                if (durationInSeconds < 24)
                    return true;
            }
        }
        return false;
    }

	public void SaveSideIconUnlock(ToolIconButton icon)
	{
		if (!string.IsNullOrEmpty (icon.id)) 
		{
			// Saving again overwrites the ticks and restarts the 24-hour window.
			PlayerPrefs.SetString(icon.id, System.DateTime.Now.Ticks.ToString());
			PlayerPrefs.Save();
		}
	}

    public void SaveSpriteIconUnlock(SpriteTouchLock icon)
    {
        if (!string.IsNullOrEmpty(icon.id))
        {
            PlayerPrefs.SetString(icon.id, System.DateTime.Now.Ticks.ToString());
            PlayerPrefs.Save();
        }
    }

	public bool GetIDUnlockStatus(string id)
	{
		// Checks only the stored ticks, without the purchase flags or the empty-id test that the
		// other getters apply.
		if (PlayerPrefs.HasKey(id)) 
		{
			long lastSaveTime = long.Parse(PlayerPrefs.GetString(id));
			float durationInSeconds = (System.DateTime.Now.Ticks - lastSaveTime) * 1.0f * 1e-7f / 3600f;
			if (durationInSeconds < 24)
				return true;
		}
		else {
		}
		return false;
	}

	/// <summary>
	/// Starts a 24-hour unlock for any id, which GetIDUnlockStatus reads back.
	/// </summary>
	public void SaveById(string id)
	{
		if (!string.IsNullOrEmpty (id)) 
		{
			PlayerPrefs.SetString(id, System.DateTime.Now.Ticks.ToString());
			PlayerPrefs.Save();
		}
	}

	public bool GetToolUnlockStatus(BaseTool icon)
	{
		//非视频方式解锁
		if (PlayerPrefs.GetInt(full_version, 0) == 1) return true;

		// Tools open with full_version or all_level, and all_content does not cover them.
		if (PlayerPrefs.GetInt(all_level, 0) == 1) return true;
		//视频解锁时效性判定
		if (icon.lockType == BaseTool.LockType.Video)
		{

			if (!string.IsNullOrEmpty(icon.id) && PlayerPrefs.HasKey(icon.id))
			{
				long lastSaveTime = long.Parse(PlayerPrefs.GetString(icon.id));
				float durationInSeconds = (System.DateTime.Now.Ticks - lastSaveTime) * 1.0f * 1e-7f / 3600f;
				if (durationInSeconds < 24)
					return true;
			}
		}
		return false;
	}

	public void SaveToolUnlock(BaseTool icon)
	{
		if (!string.IsNullOrEmpty (icon.id)) 
		{
			PlayerPrefs.SetString(icon.id, System.DateTime.Now.Ticks.ToString());
			PlayerPrefs.Save();
		}
	}

	public void SaveRateused()
	{
		PlayerPrefs.SetInt("rate_us", 1);
		PlayerPrefs.Save();
	}
	
	public bool GetRateused()
	{
		// Only a stored 1 counts as rated.
		return PlayerPrefs.GetInt("rate_us", 0) == 1;
	}

	public void SaveLvCompleteCount()
	{
		// Reads the count and writes it back plus one, so a stored 4 becomes 5.
		PlayerPrefs.SetInt("lv_complete_count", GetLvCompleteCount() + 1);
		PlayerPrefs.Save();
	}

	public void ResetLvCompleteCount()
	{
		PlayerPrefs.SetInt("lv_complete_count", 0);
		PlayerPrefs.Save();
	}

	public int GetLvCompleteCount()
	{
		return PlayerPrefs.GetInt("lv_complete_count", 0);
	}

}
