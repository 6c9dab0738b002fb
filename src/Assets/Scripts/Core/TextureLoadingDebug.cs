/*
 * Component whose texture-loading debug flag always reads false and ignores writes, with an unused
 * text field and an empty click handler.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using RalteNex;

public class TextureLoadingDebug : MonoBehaviour
{
    public bool debugTexureLoading
    {
        get
        {
            return false;
        }
        set
        {
        }
    }

    public UnityEngine.UI.Text text;

    public void OnTexturesClick ()
    {
    }
}
