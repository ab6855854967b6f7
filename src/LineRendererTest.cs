/*
 * Turns the points of a LineRenderer into a rope of 2D rigidbodies, each hinged to the body before
 * it, and draws the line through those bodies. Ticking setupRope builds the chain from Update,
 * which also runs in edit mode. Each physics step then moves the first body to control and copies
 * every child's position back into the line.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LineRendererTest : MonoBehaviour
{
    private LineRenderer render;
    private int renderPointCount;

    public Sprite sprite;
    public Transform control;
    public bool setupRope;

    // Use this for initialization
    void Start()
    {
        render = GetComponent<LineRenderer>();
        renderPointCount = render.positionCount;
    }

    public void SetupRope()
    {
        // The flag is cleared first, so one tick of setupRope builds the chain only once.
        setupRope = false;
        Rigidbody2D lastBody = null;
        for (int i = 0; i < render.positionCount; i++)
        {
            Vector2 vec = render.GetPosition(i);

            GameObject go = new GameObject();
            go.name = i.ToString();
            go.transform.position = vec;
            go.transform.SetParent(transform);

            Rigidbody2D body = go.AddComponent<Rigidbody2D>();
            // The first body gets no hinge, and it is the end that FixedUpdate keeps on control.
            if (i != 0)
            {
                HingeJoint2D hinge = go.AddComponent<HingeJoint2D>();
                hinge.autoConfigureConnectedAnchor = false;
                hinge.connectedBody = lastBody;
                // Pins each point where it lies, in the previous body's space.
                hinge.connectedAnchor = lastBody.transform.InverseTransformPoint(vec);
            }
            lastBody = body;
        }
        Debug.Log("设置完成!");
    }

    // Update is called once per frame
    void Update()
    {
        if (setupRope)
            SetupRope();
    }

    void FixedUpdate()
    {
        // Nothing moves until the child count equals the point count, so child i matches point i,
        // for example after SetupRope has run on an object with no other children.
        if (transform.childCount == render.positionCount)
        {
            transform.GetChild(0).position = control.position;
            for (int i = 0; i < render.positionCount; i++)
            {
                render.SetPosition(i, transform.GetChild(i).position);
            }
        }
    }
}
