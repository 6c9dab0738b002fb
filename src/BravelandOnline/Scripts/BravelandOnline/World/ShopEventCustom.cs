/*
 * Shop event whose empty slots are filled from the player's available units, with five slots when
 * no list was saved. Each filled slot offers as many creatures as the event's leadership budget
 * buys at that creature's leadership cost, and never fewer than one.
 */
namespace BravelandOnline
{
    using System.Collections.ObjectModel;
    using BravelandOnline.Core;
    using PPTech;
    using UnityEngine;

    /// <summary>
    /// Ивент ходового узла, продается набор доступных юнитов в определенном количестве
    /// </summary>
    public class ShopEventCustom : ShopEventBase
    {
        private const int CountSlots = 5;

        public int leadership;

        #region NodeEvent

        protected override void FillShop()
        {
            if (_icreatures == null || _icreatures.Length == 0)
            {
                _icreatures = new InfoCreature[CountSlots];
            }

            ReadOnlyCollection<PlayerUnitData> availableUnits = Player.current.unitsAvailable;

            // Slot i is paired with the i-th available unit. Saved slots are kept, and slots past
            // the end of the available list or without metadata stay null.
            for (int i = 0; i < _icreatures.Length; i++)
            {
                if (_icreatures[i] != null)
                {
                    continue;
                }

                if (i >= availableUnits.Count)
                {
                    _icreatures[i] = null;
                    continue;
                }

                CreatureMetadata metadata = CreatureMetadata.Find(availableUnits[i].name);

                if (metadata == null)
                {
                    _icreatures[i] = null;
                    continue;
                }

                // Integer division is used. For example, leadership 100 with a creature cost of 30
                // gives 3, and a cost above 100 still gives 1.
                _icreatures[i] = new InfoCreature()
                {
                    creatureName = availableUnits[i].name,
                    startAmount = Mathf.Max(1, leadership / metadata.leadership),
                    amount = Mathf.Max(1, leadership / metadata.leadership),
                };
            }
        }
        #endregion
    }
}
