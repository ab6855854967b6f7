/*
 * Holds inspector references to a painter, a body and a material; its methods do nothing.
 */
using UnityEngine;

public class Test : MonoBehaviour
{
    public RenderTexturePainter painter;
    public Rigidbody2D circleBody;
    public PhysicsMaterial2D drawLineMat;
    
    void Start()
    {
    }

    public void OnHover(GameObject go)
    {
    }
}
