using System.Collections;

/// <summary>
/// Level4's mouth-bug popup; it opens once Level4's view is loaded.
/// </summary>
public class KillMouthBugPopupController : BasePopUp
{
    protected override IEnumerator Start()
    {
        checkViewLoaded = Level4.LevelPageManager.Instance.gameViewController;
        return base.Start();
    }
}
