/*
 * A fishing spot with a cooldown that delegates its action to map scripts. On firing, onConfigure
 * runs if fishData is missing, then onAction runs. Either script may call Cancel, which makes the
 * event stop and step back. Otherwise the hero steps back if still on this node. The cooldown
 * popup uses fishing-specific localized texts.
 */
using System.Collections;
using LitJson;
using RalteNex;
using UnityEngine;
using BravelandOnline.Core;
using BravelandOnline.Metadata;

namespace BravelandOnline
{
    public class FishEvent : CooldownEvent
    {
        [WorldMapEvent(typeof(FishEvent))]
        public string onConfigure;
        [WorldMapEvent(typeof(FishEvent))]
        public string onAction;

        public string coinNameSprite;

        public string fishSprite;

        public FishData fishData;
    
        public PPSpriteBundle bundleItemResources;
        public PPSpriteBundle bundleFish;

        public InfoPopup popupPrototype;

        bool _cancel;

        public override string coinSprite
        {
            // Uses coinNameSprite, with "coin" passed to IfWhiteSpace as the fallback.
            get { return this.coinNameSprite.IfWhiteSpace("coin"); }
        }

        public override string FillCooldownLog(JObject log)
        {
            log["node"] = node.name;
            return "fish.cooldown";
        }

        protected override IEnumerator FireUnlocked()
        {
            // Runs the configure script only while fishData is null, before the action script that
            // may use it.
            if (fishData == null && !string.IsNullOrEmpty(onConfigure))
            {
                yield return node.map.script.StartCoroutine(onConfigure, this);
            }
            if (!string.IsNullOrEmpty(onAction))
            {
                yield return node.map.script.StartCoroutine(onAction, this);
            }	

            // The cancel flag is reset when it is handled here, so one Cancel affects only this
            // firing.
            if (_cancel)
            {
                _cancel = false;
                stopExecution = true;
                node.map.StepBack();
                yield break;
            }
		
            WorldMap map = node.map;
            // Steps back only if the hero is still on this node; a script may already have moved
            // the hero.
            if (map.hero.node == node)
            {
                map.StepBack();
            }
        }

        protected override void ConfigureUnlockPopup(NodeEventCooldownPopup popup)
        {
            popup.availableText = Localization.GetMessage("FishEvent.FishAvailable");
            popup.waitText = Localization.GetMessage("FishEvent.FishNotAvailable");
            popup.availableButtonText = Localization.GetMessage("FishEvent.ComeHere");
        }

        /// <summary>
        /// Meant to be called from the onAction script while FireUnlocked is waiting on it.
        /// </summary>
        public void Cancel()
        {
            _cancel = true;
        }
    }
}
