/*
 * Builds a chest reward of spell scrolls: a spell plus an amount. Apply either grants the spell as
 * new or adds the amount to the existing one, setting isNew or isFullStack, which the comment,
 * bottom sprite and bottom text then read. Because those flags are set only in Apply or through
 * the public setters, the display calls reflect the outcome only after Apply has run. A spell
 * already at its maximum level is shown with a coin compensation that depends on its tier.
 */
using UnityEngine;
using LitJson;
using PPTech;
using RalteNex;

namespace BravelandOnline.Core
{
    public class ChestResultScroll : ChestResult
    {
        public ChestResultScroll(Spell _spell, int amount)
        {
            spell = _spell;
            this.amount = amount;
        }

        #region ChestResult Members

        public Spell spell { get; set; }
        public int amount { get; set; }
        public bool isNew { get; set; }
        public bool isFullStack { get; set; }

        public override void ConfigureSprite(PPSprite sprite, FTRuntime.SwfClip clip)
        {
            sprite.ChangeBundle(spell.iconSpriteBundle, spell.iconSprite);
            sprite.transform.localPosition += new Vector3(0f, 45f, 0f);
            UnitSpriteScaler scaler = sprite.GetComponent<UnitSpriteScaler>();
            if (scaler)
            {
                scaler.enabled = false;
            }
        }

        public override void Apply()
        {
            // A spell the player does not have is added with 1 rather than amount; otherwise
            // amount is passed to UpdateSlice.
            var data = Player.current.GetAvailableSpellNew(spell.name);
            if (data == null)
            {
                isNew = true;
                Player.current.AddSpellNew(spell.name, 1);
            }
            else
            {
                int maxLevel = spell.maxLevel;
                // isFullStack is decided from the level before UpdateSlice runs, so only a spell
                // already at maxLevel beforehand is flagged.
                if (data.level == maxLevel)
                {
                    isFullStack = true;
                }
                data.UpdateSlice(amount);
            }
        }

        public override JValue GetLog()
        {
            return new JObject(2)
                .Add("type", "scroll")
                .Add("isNew", isNew)
                .Add("spell", new JObject(2)
                    .Add("id", spell.className)
                    .Add("count", amount));
        }

        public override string GetComment()
        {
            if (isNew)
            {
                return Localization.GetMessage("ChestResult.New");
            }
            else if (isFullStack)
            {
                return string.Format(Localization.GetMessage("ChestResult.Max"), CommonUI.current.positiveColor.ToHex());
            }
            // With neither flag set, the comment is the plain count; for example, amount 3 gives
            // "+3".
            return "+" + amount;
        }

        public override void ConfigureBottomSprite(PPSprite sprite)
        {
            if (isFullStack)
            {
                sprite.ChangeBundle(CommonUI.current.commonUIBundle, "coin");
            }
        }

        public override void ConfigureBottomText(PPTextMesh text)
        {
            if (isFullStack)
            {
                // A full stack shows the coin compensation in gold, so a tier 3 spell shows +5000,
                // with the text moved 18 units left beside the coin sprite set by
                // ConfigureBottomSprite.
                text.text = "<color=#e3bd4c>+" +  Compensation()+ "</color>";
                text.transform.localPosition += new Vector3(-18f, 0f, 0f);
            }
            else
            {
                Color col;
                // Tier 2 uses the rare colour, tier 3 the elite colour, and any other tier white;
                // the label index is tier minus one, so tier 2 reads label 1.
                switch (spell.tier)
                {
                    case 2:
                        col = CommonUI.current.rareColor;
                        break;
                    case 3:
                        col = CommonUI.current.eliteColor;
                        break;
                    default:
                        col = new Color32(255, 255, 255, 255);
                        break;
                }
                text.text = string.Format("<color=#{0}>{1}</color>", col.ToHex(), Localization.GetMessage(CreatureMetadata.RarenessLabels[spell.tier - 1]));
            }


        }

        public override void SetHelpMessage(PPTextMesh text)
        {
            Player player = Player.current;
            // When the player has a current faction whose table entry, found by the faction's
            // integer value, lacks this spell, the help text says the scroll belongs to another
            // hero.
            if (player.currentFaction!=null && !Tables.Factions[(int)player.currentFaction.faction].HasSpells(spell.className))
            {
                text.text = Localization.GetMessage("ChestResult.AnotherHero");
            }
            else
            {
                base.SetHelpMessage(text);
            }
        }
        
        private int Compensation()
        {
            if (!spell)
            {
                return 0;
            }
            // Compensation per tier: 1 gives 1000, 2 gives 2000, 3 gives 5000 and any other tier
            // 500; no spell gives 0.
            switch (spell.tier)
            {
                case 1:
                    return 1000;
                case 2:
                    return 2000;
                case 3:
                    return 5000;
                default:
                    return 500;
            }
        }

        public override bool isEmpty
        {
            get
            {
                return !spell;
            }
        }

        public override bool isAvailable
        {
            get
            {
                // Offered from player level 5 upward.
                return Player.current.level >= 5;
            }
        }

        #endregion ChestResult Members
    }
}
