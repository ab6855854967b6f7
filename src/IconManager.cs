using UnityEngine;

/// <summary>
/// No behaviour of its own; both callbacks are empty.
/// </summary>
public class IconManager : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
