using UnityEngine;

/// <summary>
/// The game's own mask (not Unity's SpriteMask): the sprites under it show only inside maskSize,
/// a rectangle in its local space. BandageDrag and LineDrag grow or move it to reveal them.
/// </summary>
public class SpriteMask : MonoBehaviour
{
    public Rect maskSize;
}
