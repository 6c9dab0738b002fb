/*
 * Turns a slot marker into a creature taken from the current battle configuration. Configure finds
 * the slot for the player's side and stores its creature, count and number, destroying the marker
 * when any of them is missing. ConfigureStack must follow a successful Configure, since it
 * instantiates the stored creature and fills the stack from those fields.
 */
using UnityEngine;

namespace BravelandOnline
{
    public class CreatureStackConfiguredSlot : CreatureStackBuilderBase
    {
        public int slotNumber;

        private CreatureMetadata _creatureData;
        private int _creatureCount;
        private int _index;

        public override bool Configure(BattlePlayerBase player)
        {
            BattleConfiguration battleConfiguration = BattleScene.current.configuration;

            if (battleConfiguration == null)
            {
                Destroy(gameObject);
                return false;
            }

            BattleSlotConfiguration slot;
            bool succes;

            // Neutral reads the enemy slots; Ally and any other side read the ally slots.
            switch (player.side)
            {
                case PlayerSide.Neutral:
                case PlayerSide.Enemy:
                    succes = battleConfiguration.GetEnemySlot(slotNumber, out slot);
                    break;
                case PlayerSide.Player:
                    succes = battleConfiguration.GetPlayerSlot(slotNumber, out slot);
                    break;
                case PlayerSide.Ally:
                default:
                    succes = battleConfiguration.GetAllySlot(slotNumber, out slot);
                    break;
            }

            if (!succes)
            {
                Destroy(gameObject);
                return false;
            }

            _index = slotNumber;

            // A slot with no creature, or a count of zero or less, yields no stack.
            if (!slot.creature || slot.count <= 0)
            {
                Destroy(gameObject);
                return false;
            }
            _creatureData = slot.creature;
            _creatureCount = slot.count;
            return true;
        }

        public override Creature ConfigureStack(CreatureStack stack, BattlePlayerBase player)
        {
            GameObject creaturePrefab = _creatureData.gameObject;

            GameObject instanceOfCreature = (GameObject)Instantiate(creaturePrefab);
            instanceOfCreature.name = _creatureData.className;

            CreatureStackBuilderBase builder = instanceOfCreature.GetComponent<CreatureStackBuilderBase>();

            // The prefab's SingleStackBuilder runs only for a stack of exactly one creature.
            if (_creatureCount == 1)
            {
                SingleStackBuilder singleBuilder = builder as SingleStackBuilder;

                if (singleBuilder)
                {
                    singleBuilder.ConfigureStack(stack, player);
                }
            }

            // The instance's builder is removed whether or not it ran.
            if (builder)
            {
                Destroy(builder);
            }

            // Destroy takes effect at the end of the frame, so the fields below are still
            // readable; count and index are written after the builder, so the slot's values win.
            Destroy(gameObject);
            stack.count = _creatureCount;
            stack.originalIndex = _index;
            return instanceOfCreature.GetComponent<Creature>();
        }

        void OnDrawGizmos()
        {
            Transform t = transform;
            Gizmos.matrix = t.localToWorldMatrix;
            // The cube is 50 units across: blue for slots left of world x 0, red otherwise.
            Gizmos.color = t.position.x < 0 ? Color.blue : Color.red;
            Gizmos.DrawCube(Vector3.zero, 50 * Vector3.one);
        }
    }
}
