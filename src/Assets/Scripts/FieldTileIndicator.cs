/*
 * Marks an indicator as released so FieldTile can reuse its slot, and destroys it on Finish.
 */
using UnityEngine;

public class FieldTileIndicator : MonoBehaviour
{
    public PPTextLabel value;

    public bool isReleased { get; private set; }

    public void ReleaseAnimation()
    {
        isReleased = true;
    }

    public void Finish()
    {
        Destroy(gameObject);
    }
}
