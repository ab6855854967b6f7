using UnityEngine;

/// <summary>
/// Scratch values that CommonToolLogicManager keeps on a tool's target between its calls, so each
/// target has its own progress.
/// </summary>
public class HandleTarget : MonoBehaviour
{
    public bool userBool;
    public float userFloat;
}
