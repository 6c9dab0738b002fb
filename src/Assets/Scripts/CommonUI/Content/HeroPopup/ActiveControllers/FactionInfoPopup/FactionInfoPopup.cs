/*
 * Fills a faction info popup with localized rich text built from the relation tables. The title
 * and effect line come straight from the faction's table row. Two helper methods walk every entry
 * of Tables.Factions and join the genitive titles of unlocked factions that pass a relation test
 * into a colored list. OnConfigure runs the helpers and, for the negative and school labels, picks
 * a different template or blanks the label when a list comes back empty. The faction field must be
 * set before configuration; with CreatureFaction.Unknown only the OK button is wired and no text
 * is assigned.
 */
using System;
using System.Text;
using RalteNex;
using BravelandOnline;
using BravelandOnline.Core;
using UnityEngine;

public class FactionInfoPopup : Popup
{
    [SerializeField]
    private PPButtonBase _okButton;

    [SerializeField]
    private PPTextMesh _textEffect;
    [SerializeField]
    private PPTextMesh _textSchool;

    [SerializeField]
    private PPTextMesh _textPositive;

    [SerializeField]
    private PPTextMesh _textNegative;

    [SerializeField]
    private PPTextMesh _title;

    /// <summary>
    /// Set by the caller before the popup is configured; its integer value is used directly as an
    /// index into Tables.Factions.
    /// </summary>
    [NonSerialized]
    public CreatureFaction faction;

    protected override void OnConfigure()
    {
        _okButton.Tap = new Action<PPButtonBase>(CloseHandler);
        if (faction != CreatureFaction.Unknown)
        {
            _title.text = Tables.Factions[(int)faction].GetHeroName();
            _textEffect.text = Localization.GetMessage("Tables." + faction.ToString() + "Effect");

            // The positive list is formatted without an emptiness check, so an empty list still
            // produces the UpdateMorale template with nothing inserted.
            _textPositive.text = string.Format(Localization.GetMessage("FactionInfoPopup.UpdateMorale"), GetDescriptionRelation(true)).WrapRich(40);

            string str = GetDescriptionRelation(false);
            // Empty means no unlocked faction has a negative value, so the label is cleared rather
            // than showing a template with a blank insert.
            if (string.IsNullOrEmpty(str))
            {
                _textNegative.text = string.Empty;
            }
            else
            {
                _textNegative.text = string.Format(Localization.GetMessage("FactionInfoPopup.ReduceMorale"), str).WrapRich(40);
            }


            string str2 = GetDescriptionRelationUnits();
            // Non-empty only when some unlocked faction has a negative GetValueOfRelation value;
            // otherwise the Neutral template names just this faction.
            if (!string.IsNullOrEmpty(str2))
            {
                _textSchool.text = string.Format(Localization.GetMessage("FactionInfoPopup.PresentsSuffer"), Tables.Factions[(int)faction].GetTitleNominative(), GetDescriptionRelationUnits()).WrapRich(40);
            }
            else
            {
                _textSchool.text = string.Format(Localization.GetMessage("FactionInfoPopup.Neutral"), Tables.Factions[(int)faction].GetTitleNominative()).WrapRich(40);
            }
        }

    }


    /// <summary>
    /// Builds the list for one sign: true keeps positive values, false keeps negative ones, and
    /// zero never matches. The first pass counts matches so the second pass knows when the final
    /// separator is due. For matches A, B and C the count starts at 3; A is written, B follows ", "
    /// while the count is 2, and C follows the localized "and" once the count is 1, giving "A, B
    /// and C".
    /// </summary>
    string GetDescriptionRelation(bool sign)
    {
        StringBuilder result = new StringBuilder();

        int countUnits = 0;
        for (int i = 0; i < Tables.Factions.Length; i++)
        {
            float rel = Relations.GetValueOfRelationFactionAndCreature(faction, Tables.Factions[i].Id);

            if (rel > 0 && sign || rel < 0 && !sign)
            {
                countUnits++;
            }
        }
        // Here "first" becomes true once a name has been written, so it marks that the list is no
        // longer empty.
        bool first = false;

        String colorCode = sign ? "#1b8200" : "#bf1e13"; //Green and Red

        for (int i = 0; i < Tables.Factions.Length; i++)
        {
            float rel = Relations.GetValueOfRelationFactionAndCreature(faction, Tables.Factions[i].Id);

            if (rel > 0 && sign ||
                rel < 0 && !sign)
            {
                // Only factions the player has unlocked are written; the loop index is cast to
                // CreatureFaction for this check.
                if (Tables.IsFactionUnlockedForPlayer((CreatureFaction)i))
                {
                    string name = Tables.IsFactionUnlockedForPlayer((CreatureFaction)i) ? Tables.Factions[i].GetTitleGenitive() : Tables.Factions[0].GetTitleGenitive();

                    if (!first)
                    {
                        result.Append("<color=" + colorCode + ">" + name + "</color>");
                    }
                    else
                    {
                        if (countUnits <= 1)
                        {
                            result.Append(" " + Localization.GetMessage("Common.And") + " ");

                        }
                        else
                        {
                            result.Append(", ");
                        }
                        result.Append("<color=" + colorCode + ">" + name + "</color>");
                    }
                    first = true;
                    countUnits--;

                }
            }
        }
        return result.ToString();
    }


    /// <summary>
    /// Same list pattern as GetDescriptionRelation, but it reads GetValueOfRelation, keeps only
    /// negative values, colors names with CommonUI's negative color and appends the magnitude. It
    /// returns an empty string when the counting pass finds no negative value.
    /// </summary>
    string GetDescriptionRelationUnits()
    {
        StringBuilder result = new StringBuilder();

        int countUnits = 0;
        for (int i = 0; i < Tables.Factions.Length; i++)
        {
            float rel = Relations.GetValueOfRelation(faction, Tables.Factions[i].Id);

            if (rel < 0)
            {
                countUnits++;
            }
        }
        if (countUnits == 0)
        {
            return string.Empty;
        }

        // Unlike the other helper, "first" starts true and is cleared after the first name, so
        // separators go only before later names.
        bool first = true;

        for (int i = 0; i < Tables.Factions.Length; i++)
        {
            float rel = Relations.GetValueOfRelation(faction, Tables.Factions[i].Id);

            if (rel < 0 && Tables.IsFactionUnlockedForPlayer((CreatureFaction)i))
            {
                string fName = Tables.IsFactionUnlockedForPlayer((CreatureFaction)i) ? Tables.Factions[i].GetTitleGenitive() : Tables.Factions[0].GetTitleGenitive();


                if (!first)
                {

                    if (countUnits <= 1)
                    {
                        result.Append(" " + Localization.GetMessage("Common.And") + " ");
                    }
                    else
                    {
                        result.Append(", ");

                    }
                }
                countUnits--;
                first = false;
                // A value of exactly -1 adds no number; -2 appends "(2)" and -0.5 appends "(0.5)".
                string relStr = Mathf.Abs(-1f - rel) < Mathf.Epsilon ? string.Empty : "(" + -rel + ")";
                result.Append("<color=#" + CommonUI.current.negativeColor.ToHex() + ">" + fName + relStr + "</color>");
            }
        }
        return result.ToString();
    }
}
