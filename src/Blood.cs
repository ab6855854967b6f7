/*
 * Keeps a blood object drifting by pushing its Rigidbody2D each frame with a small random force,
 * until StopMove freezes it for good.
 */
using UnityEngine;

public class Blood : MonoBehaviour
{
    private Rigidbody2D body;

    private Vector2 force;

    /// <summary>
    /// Starting at 2 makes the first random force come about one second in; until then force is
    /// zero and Update pushes nothing.
    /// </summary>
    private float elapsed = 2f;

    void Start()
    {
        body = GetComponent<Rigidbody2D>();
    }
    void Update()
    {
        elapsed += Time.deltaTime;

        if(elapsed > 3f)
        {
            elapsed = 0f;
            force = new Vector2(Random.Range(-0.1f, 0.1f), Random.Range(-0.1f, 0.1f));
        }

        body.AddForce(force);
    }

    /// <summary>
    /// Removing the collider stops a second trigger.
    /// </summary>
    public void StopMove()
    {
        enabled = false;
        body.velocity = Vector2.zero;
        Destroy(GetComponent<Collider2D>());
        Destroy(this);
    }
}
