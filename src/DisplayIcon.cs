using UnityEngine;

public class DisplayIcon : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    void OnBecameVisible()
    {
        Debug.Log("OnBecameVisible");
    }

    void OnBecameInvisible()
    {
        Debug.Log("OnBecameInvisible");
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 pos = transform.localPosition;
        // Drifts left two local units per second, independent of frame rate, with no stopping
        // point.
        pos.x -= Time.deltaTime * 2;
        transform.localPosition = pos;
    }
}
