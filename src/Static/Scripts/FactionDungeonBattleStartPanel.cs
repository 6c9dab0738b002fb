/*
 * Swaps the faction icon's sprite bundle for the one named after the faction and keeps the icon's
 * start sprite name. Unknown, or the same faction as the last call, leaves the icon unchanged.
 */
using UnityEngine;

namespace BravelandOnline
{
	public class FactionDungeonBattleStartPanel  : BattleStartPanel
	{
		public PPSprite factionIcon;

		private CreatureFaction _currentFaction;

		public void UpdateFaction(CreatureFaction faction)
		{
			if (faction == CreatureFaction.Unknown || _currentFaction == faction)
				return;

			_currentFaction = faction;

            string nameSprite = "BattleEndPopup-" + _currentFaction.ToString();
            PPSpriteBundle bundle = Resources.Load<PPSpriteBundle>("SpriteBundles/" + nameSprite);

			factionIcon.ChangeBundle(bundle, factionIcon.startSprite);
		}
	}
}
