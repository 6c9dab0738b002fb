/*
 * Plays its particle reference when the effective enabled state XOR invert is true, and stops it
 * otherwise.
 */
namespace BravelandOnline
{
    using UnityEngine;

    public class ParticleScript : NodeScript
    {
        public ParticleReference particle;

        /// <summary>
        /// Инвертировать?
        /// </summary>
        public bool invert;

        public override void SetEnabled(bool enabled)
        {
            if (enabled ^ invert)
                particle.Play();
            else
                particle.Stop();
        }
    }
}
