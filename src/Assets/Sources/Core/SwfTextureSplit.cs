/*
 * Texture source that returns a sprite's associated alpha split texture, or null when the sprite
 * has none.
 */
using UnityEngine;
using FTRuntime;

public class SwfTextureSplit : SwfTextureSourceAsset
{
    public string alphaTexturePath;

    public override Texture2D GetAlphaTexture(Sprite sprite)
    {
        if(sprite.associatedAlphaSplitTexture)
        {
            return sprite.associatedAlphaSplitTexture;
        }

        return null;
    }
}
