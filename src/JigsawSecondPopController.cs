using System;
using System.Collections;

/// <summary>
/// Level4's tooth jigsaw popup; it opens once Level4's view is loaded and raises OnFinished when
/// it closes.
/// </summary>
public class JigsawSecondPopController : BasePopUp
{
    public event Action OnFinished;

    protected override IEnumerator Start()
    {
        checkViewLoaded = Level4.LevelPageManager.Instance.gameViewController;
        return base.Start();
    }

    protected override void OnClose()
    {
        base.OnClose();
        if (OnFinished != null)
        {
            OnFinished();
        }
    }
}
