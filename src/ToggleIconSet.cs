/*
 * Also runs in edit mode: ticking start makes the next Update give each direct child a copy of
 * toggleIcon as its Toggle's graphic.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ToggleIconSet : MonoBehaviour
{
    public RectTransform toggleIcon;
    public bool start;
    // Use this for initialization
    void Start()
    {
    }

    void StartCheck()
    {
        // Clearing the flag first makes one tick run once; ticking again adds another icon to
        // every child.
        start = false;
        foreach (Transform tran in transform)
        {
            // Each child needs a Toggle and toggleIcon needs an Image, or the lines below throw.
            Toggle toggle = tran.GetComponent<Toggle>();
            Transform bgTran = Instantiate(toggleIcon);
            Image img = bgTran.GetComponent<Image>();
            img.rectTransform.SetParent(tran);
            img.rectTransform.anchoredPosition = Vector2.zero;
            toggle.graphic = img;
            // set as the first
            img.rectTransform.SetAsFirstSibling();
            img.rectTransform.localScale = Vector3.one;
            bgTran.name = "Toggle";
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (start)
        {
            StartCheck();
        }
    }
}
