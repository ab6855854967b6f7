/*
 * A popup mini-game in which a drug tool is dragged onto a bug. Awake hides the drug and the bug,
 * shrinks them to zero scale and subscribes to the drug's trigger; OnShow then grows both back in.
 * When the drug touches the object named "Map" it fades out and returns to its start. When it
 * touches "BugTarget" a timed kill sequence runs that destroys the bug, fades in the done image,
 * plays a particle effect and closes the popup a second later. OnClose tells the level's game view
 * through SendMessage, but only if the kill finished.
 */
using System.Collections;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

public class KillToothBugPopupController : BasePopUp
{
    [Space]
    public RectTransform handClickTip;
    public RectTransform handUITip;
    public Image doneImg;
    public ParticleSystem doneParticle;
    
    public TriggerTarget drugTool;
    public Transform bugTarget;

    private bool _isFinished;

    /// <summary>
    /// Zero scale here is the starting point that the 0.5 s DOScale in ShowDrugAndBug grows from.
    /// </summary>
    private void Awake()
    {
        drugTool.gameObject.SetActive(false);
        bugTarget.gameObject.SetActive(false);
        drugTool.transform.localScale = Vector3.zero;
        bugTarget.transform.localScale = Vector3.zero;
        drugTool.OnTriggerEnter += DrugTool_OnTriggerEnter;
    }

    private void ShowDrugAndBug()
    {
        drugTool.gameObject.SetActive(true);
        bugTarget.gameObject.SetActive(true);
        handUITip.gameObject.SetActive(true);
        drugTool.transform.DOScale(Vector3.one, 0.5f);
        bugTarget.transform.DOScale(Vector3.one, 0.5f);
    }

    /// <summary>
    /// Other colliders are ignored, so only these two exact object names have any effect.
    /// </summary>
    private void DrugTool_OnTriggerEnter(Collider2D other)
    {
        if(other.name == "Map") 
        {
            ResetDrugPosition();
        }
        else if (other.name == "BugTarget")
        {
            OnDrugHoverBugTarget();
        }
    }

    /// <summary>
    /// Dragging stays off for the whole 1 s fade. The completion callback turns it back on, returns
    /// the tool and restores opaque white, so the next attempt starts fully visible.
    /// </summary>
    private void ResetDrugPosition()
    {
        var dragTool = drugTool.GetComponent<UGUIDrag>();
        var drugImage = drugTool.GetComponent<Image>();
        dragTool.canDrag = false;
        drugImage.DOFade(0, 1).OnComplete(() =>
        {
            dragTool.canDrag = true;
            dragTool.BackPosition();
            drugImage.color = Color.white;
        });
    }

    /// <summary>
    /// Timeline from the hover: the drug moves onto the bug over 0.2 s and spins 720 degrees over 1
    /// s. Its fade and the bug's shake start at 0.5 s, and the bug shrinks from 1 s to 1.5 s, after
    /// which OnComplete runs and the bug is destroyed. The BlockLayer shown here is removed in
    /// OnFinished.
    /// </summary>
    private void OnDrugHoverBugTarget()
    {
        BlockLayer.Show("BlockLayer2");
        var dragTool = drugTool.GetComponent<UGUIDrag>();
        var drugImage = drugTool.GetComponent<Image>();
        dragTool.canDrag = false;
        dragTool.transform.DOMove(bugTarget.transform.position, 0.2f);
        dragTool.transform.DOLocalRotate(new Vector3(0, 0, 720), 1f).SetRelative();
        drugImage.DOFade(0, 1).SetDelay(0.5f);
        AudioManager.Instance.PlaySoundEffect("kill1");
        var targetRt = bugTarget.GetComponent<RectTransform>();
        targetRt.DOShakeAnchorPos(1, 10, 20, 40).SetDelay(0.5f);
        bugTarget.DOScale(Vector3.zero, 0.5f).OnComplete(()=>
        {
            OnComplete();
            Destroy(bugTarget.gameObject);
        }).SetEase(Ease.InBack).SetDelay(1);
    }

    /// <summary>
    /// _isFinished must be set before Close runs, because OnClose reads it to decide whether to
    /// notify the game view.
    /// </summary>
    private void OnComplete()
    {
        _isFinished = true;
        doneImg.DOFade(1f, 0.5f).OnComplete(()=>
        {
            doneParticle.Play();
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
            StartCoroutine(OnFinished());
        }).SetDelay(0.5f);
    }

    /// <summary>
    /// The popup closes before the input block from OnDrugHoverBugTarget is lifted.
    /// </summary>
    private IEnumerator OnFinished()
    {
        yield return new WaitForSeconds(1f);
        Close();
        BlockLayer.Remove();
    }

    protected override void OnUnlockContents()
    {
    }
    
    /// <summary>
    /// checkViewLoaded is assigned before the base enumerator is created and returned.
    /// </summary>
    protected override IEnumerator Start()
    {
        checkViewLoaded = Level3.LevelPageManager.Instance.gameViewController;
        return base.Start();
    }
    
    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow()
    {
        base.OnShow();
        ShowDrugAndBug();
    }

    protected override void OnClose()
    {
        base.OnClose();
        if (_isFinished)
        {
            // Calls GameViewController.OnKillToothBugDone by name, so renaming that method breaks
            // this link without a compile error.
            Level3.LevelPageManager.Instance.gameViewController.SendMessage("OnKillToothBugDone");
        }
    }
}
