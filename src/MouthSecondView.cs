/*
 * Zoomed mouth view: Awake makes the Mask child transparent black and shrinks the Container child
 * to zero; Show fades the mask to 0.4 alpha and pops the container to full size over 0.7 s, and
 * Close reverses both.
 */
using UnityEngine;

using DG.Tweening;

public class MouthSecondView : MonoBehaviour
{
    private SpriteRenderer mask;
    private Transform container;

    [HideInInspector]
    public Bone2D.Armature mainArmature;
    void Awake()
    {
        mask = transform.Find("Mask").GetComponent<SpriteRenderer>();
        Color clearBlack = Color.black;
        clearBlack.a = 0f;
        mask.color = clearBlack;

        container = transform.Find("Container");
        // The first Armature under Container, kept public so other code can animate the view's
        // role.
        mainArmature = container.GetComponentInChildren<Bone2D.Armature>();
        container.localScale = Vector3.zero;
    }

    public void Show()
    {
        mask.DOFade(0.4f, 0.7f);
        container.DOScale(Vector3.one * 1f, 0.7f).SetEase(Ease.OutBack);
    }

    public void Close()
    {
        mask.DOFade(0f, 0.7f);
        container.DOScale(Vector3.zero, 0.7f).SetEase(Ease.InBack);
    }

    void Start()
    {
        
    }
    void Update()
    {
        
    }
}
