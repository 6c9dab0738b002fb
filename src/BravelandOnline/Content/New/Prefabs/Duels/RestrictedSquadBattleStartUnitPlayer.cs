/*
 * Player unit slot that can be locked: Set hides the lock label, and Lock shows it, hides the
 * shade and stops the button from taking taps.
 */
using RalteNex;

namespace BravelandOnline
{
	public class RestrictedSquadBattleStartUnitPlayer : BattleStartUnitPlayer
	{
	    public PPSprite lockLabel;

        public override void Set(CreatureMetadata creature, int count, bool clickable)
        {
            base.Set(creature, count, clickable);
            lockLabel.opacity = 0;
        }

        public void Lock()
        {
            lockLabel.opacity = 1;
            shadeSprite.opacity = 0;
            button.ShouldReceiveInput = false;
            button.Tap = null;
        }
    }
}
