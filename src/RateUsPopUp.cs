using UnityEngine;

/// <summary>
/// Asks the player to rate the game. Rating opens the store page and remembers that the player
/// rated; closing (Close) leaves it unrated.
/// </summary>
public class RateUsPopUp : BasePopUp
{
    public void OnClickRate()
    {
        Application.OpenURL(UnlockManager.downloadLink);
        UnlockManager.instance.SaveRateused();
        Close();
    }
}
