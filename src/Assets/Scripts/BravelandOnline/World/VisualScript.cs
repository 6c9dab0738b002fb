/*
 * Node script that shows its visual at full opacity when the effective enabled state, XORed with
 * invertVisual, is true, and hides it otherwise.
 */
namespace BravelandOnline
{
    using UnityEngine;

    public class VisualScript : NodeScript
    {
        public PPOpacityController visual;

        /// <summary>
        /// Инвертировать?
        /// </summary>
        public bool invertVisual;

        public override void SetEnabled(bool enabled)
        {
            visual.opacity = enabled ^ invertVisual ? 1 : 0;
        }
    }
}
