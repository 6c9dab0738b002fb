// Stand-in for the Flash Tools runtime (FTRuntime) assets: a clip asset is its frame rate and sequences of
// frames with their labels; a texture source asset gives the renderer a sprite's alpha texture.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FTRuntime
{
    public class SwfClipAsset : ScriptableObject
    {
        [Serializable]
        public class Frame
        {
            public string[] Labels;
        }

        [Serializable]
        public class Sequence
        {
            public List<Frame> Frames = new List<Frame>();
        }

        public float FrameRate = 24f;
        public List<Sequence> Sequences = new List<Sequence>();
    }

    public abstract class SwfTextureSourceAsset : ScriptableObject
    {
        public abstract Texture2D GetAlphaTexture(Sprite sprite);
    }
}
