/*
 * Shows its visual at full opacity while the node script is effectively enabled and hides it
 * otherwise, with no inversion.
 */
namespace BravelandOnline
{
    using UnityEngine;

    public class TutorialVisualScript : NodeScript
    {
        public PPOpacityController visual;

        public override void SetEnabled(bool enabled)
        {
            visual.opacity = enabled ? 1 : 0;
        }
    }
}
