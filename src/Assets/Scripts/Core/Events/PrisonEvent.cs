/*
 * A prison spot with a cooldown whose unlock time is kept on the player's chestPrison data instead
 * of the event, so the cooldown persists with player data. Firing runs the onAction script.
 * Whether or not the script calls Cancel, the hero steps back; a cancel also stops execution.
 */
using System.Collections;
using LitJson;
using RalteNex;
using UnityEngine;
using BravelandOnline.Core;

namespace BravelandOnline
{
    public class PrisonEvent : CooldownEvent
    {
        [WorldMapEvent(typeof(PrisonEvent))]
        public string onAction;

        public Shop2ChestResultPopup popupPrototype;

        public string coinNameSprite;

        bool _cancel;

        public override System.DateTime unlockTimeUtc
        {
            get
            {
                return BravelandOnline.Core.Player.current.chestPrison.unlockTimeUtc;
            }
            set
            {
                BravelandOnline.Core.Player.current.chestPrison.unlockTimeUtc = value;
                // Refreshes the node so its display follows the new unlock time.
                this.node.Refresh();
            }
        }

        public override string coinSprite
        {
            // No fallback here: an empty coinNameSprite is returned as is.
            get { return coinNameSprite; }
        }

        public override string FillCooldownLog(JObject log)
        {
            log["node"] = node.name;
            return "prison.cooldown";
        }

        protected override IEnumerator FireUnlocked()
        {
            // Reset at the start of each firing so a stale cancel cannot carry over.
            _cancel = false;
            if (!string.IsNullOrEmpty(onAction))
            {
                yield return node.map.script.StartCoroutine(onAction, this);
            }

            if (_cancel)
            {
                stopExecution = true;
                node.map.StepBack();
                yield break;
            }

            node.map.StepBack();
        }

        protected override void ConfigureUnlockPopup(NodeEventCooldownPopup popup)
        {
            popup.availableText = Localization.GetMessage("PrisonEvent.GuardianIsBack");
            popup.waitText = Localization.GetMessage("PrisonEvent.GuardianMiss");
            popup.availableButtonText = Localization.GetMessage("PrisonEvent.ComeHere");
        }

        public void Cancel()
        {
            _cancel = true;
        }
    }
}
