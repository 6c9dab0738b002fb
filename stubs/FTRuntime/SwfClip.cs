// Stand-in for FTRuntime's SwfClip: shows one frame of a clip asset's first sequence (nothing is drawn here)
// and tells when the clip or the frame changes.
using System;
using UnityEngine;

namespace FTRuntime
{
    public class SwfClip : MonoBehaviour
    {
        [SerializeField] SwfClipAsset _clip;
        [SerializeField] Color _tint = Color.white;
        int _currentFrame;

        public event Action<SwfClip> OnChangeClipEvent;
        public event Action<SwfClip> OnChangeCurrentFrameEvent;

        public SwfClipAsset clip
        {
            get { return _clip; }
            set
            {
                _clip = value;
                _currentFrame = 0;
                if (OnChangeClipEvent != null)
                    OnChangeClipEvent(this);
            }
        }

        public Color tint
        {
            get { return _tint; }
            set { _tint = value; }
        }

        public float frameRate
        {
            get { return _clip ? _clip.FrameRate : 1f; }
        }

        internal int frameCount
        {
            get { var s = sequence; return s != null ? s.Frames.Count : 0; }
        }

        public int currentFrame
        {
            get { return _currentFrame; }
            set
            {
                value = Mathf.Clamp(value, 0, Mathf.Max(0, frameCount - 1));
                if (value == _currentFrame)
                    return;
                _currentFrame = value;
                if (OnChangeCurrentFrameEvent != null)
                    OnChangeCurrentFrameEvent(this);
            }
        }

        SwfClipAsset.Sequence sequence
        {
            get { return _clip && _clip.Sequences.Count > 0 ? _clip.Sequences[0] : null; }
        }

        // The first label of the frame shown, null when it has none.
        public string GetCurrentFrameLabel()
        {
            if (frameCount == 0)
                return null;
            var labels = sequence.Frames[_currentFrame].Labels;
            return labels != null && labels.Length > 0 ? labels[0] : null;
        }
    }
}
