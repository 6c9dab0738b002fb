/*
 * Shows a node script's visual only when the inherited enable check passes and the player's named
 * boolean flag, XORed with invertFlag, is true.
 */
namespace BravelandOnline
{
    using BravelandOnline.Core;
    using LitJson;
    using PPTech;

    public class FlagVisualScript : VisualScript
    {
        /// <summary>
        /// Имя флага.
        /// </summary>
        public string flag;

        /// <summary>
        /// Инвертировать?
        /// </summary>
        public bool invertFlag;

        public override bool CheckEnabled()
        {
            // The ^ binds tighter than &&, so the flag is XORed with invertFlag first; for
            // example, a true flag with invertFlag set gives false.
            return base.CheckEnabled() && Player.current.variables.Bool(this.flag) ^ this.invertFlag;
        }
    }
}
