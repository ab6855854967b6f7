using UnityEngine;

/// <summary>
/// No behaviour of its own; both callbacks are empty.
/// </summary>
public class GameToolTarget : MonoBehaviour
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
