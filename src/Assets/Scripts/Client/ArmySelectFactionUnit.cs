/*
 * Fills one creature slot in the army selection grid and routes its taps. Start wires the default
 * handlers, but Set rewrites both taps on every call, so one slot can be reused for different
 * creatures or left empty. Set gives the slot one of several looks: empty, a creature the player
 * has, or one the player lacks, which is shadowed and labelled as upcoming, level-gated or not yet
 * found. The main tap raises selected only if the final state allows input.
 */
using BravelandOnline.Core;
using RalteNex;
using System;
using UnityEngine;

namespace BravelandOnline
{
    public class ArmySelectFactionUnit : MonoBehaviour
    {
        public PPOpacityController opacityController;
        public PPOpacityController uiOpacityController;
        public Material shadowedMaterialBase;
        public PPSprite sprite;
        [PPSpriteProperty("@sprite")]
        public string emptySprite;
        public PPSpriteButton button;
        public PPSpriteButton helpButton;
        public PPSprite starSprite;
        public PPTextMesh starLabel;
        public PPTextMesh amountLabel;
        public PPTextMesh midLabel;
        public PPSprite classIcon;
        public PPSprite portraitSprite;
        public PPSprite questionMark;

        public Action<ArmySelectFactionUnit> selected;

        public CreatureMetadata creature { get; private set; }

        void Start()
        {
            button.Tap = OnTap;
            helpButton.Tap = OnHelpTap;
        }

        void OnTap(PPButtonBase b)
        {
            // The bare creature test uses UnityEngine.Object's bool conversion, which is false
            // both for null and for destroyed objects.
            if (creature && selected != null)
                selected(this);
        }

        void OnHelpTap(PPButtonBase b)
        {
            if (creature)
                CommonUI.current.MakeUnitInfoPopup(creature);
        }

        public void Set(CreatureMetadata creature, CreatureMetadata[] picked)
        {
            this.creature = creature;

            // These reset the pieces that the unavailable branch below hides, because a reused
            // slot keeps whatever the previous Set left.
            helpButton.GetComponent<PPSprite>().opacity = 1f;
            helpButton.IsEnabled = true;
            starSprite.opacity = 1f;
            starLabel.opacity = 1f;
            questionMark.opacity = 0f;

            if (!creature)
            {
                this.button.ShouldReceiveInput = false;
                this.button.IsEnabled = true;
                this.button.ChangeSprite(emptySprite, null, null, this.button.DisabledState);
                this.uiOpacityController.opacity = 0f;

                helpButton.Tap = null;
                this.button.Tap = null;

                return;
            }

            bool isUpcoming = GlobalSingleton<Player>.current.UpComingCreature(this.creature.className);

            this.button.ShouldReceiveInput = true;
            this.button.ChangeSprite(this.sprite.startSprite, null, null, this.button.DisabledState);
            // A creature already in picked is still shown but disabled, so it cannot be chosen
            // twice.
            this.button.IsEnabled = Array.IndexOf(picked, creature) < 0;
            this.uiOpacityController.opacity = 1f;

            portraitSprite.ChangeBundle(creature.iconSpriteBundle);
            portraitSprite.Play(creature.iconSprite);

            // Levels 1 to 5 have their own star sprites; for example, level 3 plays startSprite +
            // "_3" with no text. Any other level uses the plain star with the number written on
            // it.
            if (this.creature.level < 1 || this.creature.level > 5)
            {
                starLabel.text = creature.level.ToString();
                starSprite.Play(starSprite.startSprite);
            }
            else
            {
                starLabel.text = string.Empty;
                starSprite.Play(starSprite.startSprite + "_" + creature.level.ToString());
            }

            helpButton.Tap = OnHelpTap;

            PlayerUnitData data = GlobalSingleton<Player>.current.GetAvaliableUnit(((UnityEngine.Object)this.creature).name);

            // A null result means the player has no such unit to field, which leads to the
            // shadowed portrait and one of three messages.
            if (data != null)
            {
                amountLabel.text = data.GetAmountLabel();
                this.classIcon.Play(CreatureMetadata.ProfessionIcons[(int)this.creature.profession]);

                midLabel.text = string.Empty;

                portraitSprite.ChangeMaterial(null, true);
            }
            else
            {
                portraitSprite.ChangeMaterial(shadowedMaterialBase, true);


                amountLabel.text = string.Empty;
                classIcon.Play(string.Empty);
                this.starSprite.opacity = 0f;
                this.starLabel.opacity = 0f;

                // Upcoming creatures stay disabled, and their help tap shows the description
                // directly instead of the unit info popup.
                if (isUpcoming)
                {
                    button.IsEnabled = false;

                    midLabel.color = CommonUI.current.uiLightColor;
                    midLabel.text = Localization.GetMessage("ArmySelectFactionUnit.Soon");
                    helpButton.Tap = b => AlertPopup.Create(this.creature.description);
                }
                else if (creature.minLevel > GlobalSingleton<Player>.current.level)
                {
                    midLabel.color = CommonUI.current.uiLightGrayColor;
                    midLabel.text = string.Format(Localization.GetMessage("Hero.LevelRequired"), creature.minLevel.ToString());
                    // Input is turned off while IsEnabled is left as set above, so the final check
                    // below still drops the tap.
                    this.button.ShouldReceiveInput = false;
                }
                else
                {
                    midLabel.color = CommonUI.current.uiLightColor;
                    midLabel.text = Localization.GetMessage("SpellsHeroSlot.ContentLockedSearch0");
                }
            }

            // Either flag may have been cleared above, by picked, by an upcoming creature or by
            // the level requirement. A tap reaches OnTap only while both flags are still set.
            this.button.Tap = this.button.IsEnabled && this.button.ShouldReceiveInput ? new Action<PPButtonBase>(this.OnTap) : null;
        }
    }
}
