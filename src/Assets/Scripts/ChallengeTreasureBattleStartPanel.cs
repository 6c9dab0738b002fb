/*
 * Lays out one slot per challenge entry and marks how many battles each slot has reached.
 * Configure creates the slots and Set, called after it, updates them.
 */
using UnityEngine;
using RalteNex.CommonControls;
using BravelandOnline.Core;
using RalteNex;

namespace BravelandOnline
{
	public class ChallengeTreasureBattleStartPanel : MonoBehaviour
	{
		public PPOpacityController opacityController;

		public ChallengeTreasureBattleStartSlot slotPrototype;
		public Transform slotsContainer;

		ChallengeTreasureBattleStartSlot[] _slots;

		private float slotsSpacingX = 75.0f;
		private float _up = 35f;

		public void Configure(ChallengeTreasureData data, int numBattles)
		{
			int total = data.challenge.Length;
			_slots = new ChallengeTreasureBattleStartSlot[total];

			Vector3 pos = Vector3.zero;

			// More than five slots raise the first row by 35. Slot 5 onward forms a second row at
			// y = -40, so with 7 slots the rows start at y 35 and y -40.
			if (total > 5)
			{
				pos.y += _up;
			}

			for (int i = 0; i < total; ++i)
			{
				if (i == 5)
				{
					pos.y = -slotsSpacingX + _up;
					pos.x = 0;
				}

				ChallengeTreasureBattleStartSlot slot = GameObject.Instantiate<ChallengeTreasureBattleStartSlot>(slotPrototype);
				slot.transform.AttachTo(slotsContainer, pos);
				slot.opacityController.opacityController = this.opacityController;
				_slots[i] = slot;
				pos.x += slotsSpacingX;
			}
		}

		public void Set(ChallengeTreasureData data, int numBattles)
		{
			for (int i = 0; i < _slots.Length; ++i)
			{
				// Slot i is flagged when i < numBattles, so 3 flags slots 0 to 2.
				_slots[i].Set(data, i, i < numBattles);
			}
		}
	}
}
