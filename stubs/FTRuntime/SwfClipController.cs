// Stand-in for FTRuntime's SwfClipController: plays its SwfClip frame by frame at the clip's frame rate times
// rateScale (SwfManager steps it each frame), forward or backward, once or in a loop; a clip played once stops
// after its last frame, an empty one after one frame's time, and OnStopPlayingEvent tells so.
using System;
using UnityEngine;

namespace FTRuntime
{
    [RequireComponent(typeof(SwfClip))]
    public class SwfClipController : MonoBehaviour
    {
        public enum LoopModes
        {
            Once,
            Loop
        }

        public enum PlayModes
        {
            Forward,
            Backward
        }

        public bool autoPlay = true;
        public float rateScale = 1f;
        public LoopModes loopMode = LoopModes.Once;
        public PlayModes playMode = PlayModes.Forward;

        SwfClip _clip;
        bool _isPlaying;
        float _tickTimer;

        public event Action<SwfClipController> OnStopPlayingEvent;

        public SwfClip clip
        {
            get { return _clip ? _clip : (_clip = GetComponent<SwfClip>()); }
        }

        public bool isPlaying
        {
            get { return _isPlaying; }
        }

        public bool isStopped
        {
            get { return !_isPlaying; }
        }

        void OnEnable()
        {
            SwfManager.Add(this);
        }

        void OnDisable()
        {
            SwfManager.Remove(this);
        }

        void Start()
        {
            if (autoPlay)
                Play(false);
        }

        public void Play(bool rewind)
        {
            if (rewind)
                Rewind();
            _isPlaying = true;
            _tickTimer = 0f;
        }

        public void Stop(bool rewind)
        {
            bool wasPlaying = _isPlaying;
            _isPlaying = false;
            if (rewind)
                Rewind();
            if (wasPlaying && OnStopPlayingEvent != null)
                OnStopPlayingEvent(this);
        }

        void Rewind()
        {
            var c = clip;
            if (c)
                c.currentFrame = playMode == PlayModes.Forward ? 0 : c.frameCount - 1;
        }

        internal void Step(float deltaTime)
        {
            var c = clip;
            if (!_isPlaying || !c)
                return;
            float frameTime = 1f / c.frameRate;
            _tickTimer += deltaTime * rateScale;
            while (_isPlaying && _tickTimer >= frameTime)
            {
                _tickTimer -= frameTime;
                bool forward = playMode == PlayModes.Forward;
                if (forward ? c.currentFrame < c.frameCount - 1 : c.currentFrame > 0)
                    c.currentFrame += forward ? 1 : -1;
                else if (loopMode == LoopModes.Loop)
                    Rewind();
                else
                    Stop(false);
            }
        }
    }
}
