/*
 * Shows one challenge stage slot: a tick for a finished stage, or else the portrait of stage num
 * loaded from its sprite bundle in the challenge data.
 */
using UnityEngine;

namespace BravelandOnline
{
	public class ChallengeTreasureBattleStartSlot : MonoBehaviour
	{
		public PPSprite portrait;
		public PPSprite tick;
		public PPOpacityController opacityController;

		public void Set(ChallengeTreasureData data, int num,  bool isTick)
		{
			tick.opacity = isTick ? 1.0f : 0.0f;
			
			if (!isTick)
				portrait.ChangeBundle(PPSpriteBundle.Load(data.challenge[num].bundle), data.challenge[num].portrait);
		}
	}
}
