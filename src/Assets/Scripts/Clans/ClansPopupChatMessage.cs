/*
 * Renders one clan chat line into bodyText. System bodies made of '#'-separated parts (Join or
 * Leave, Kick, Ban, Demote or Promote) are rebuilt as a localized sentence in grey. Any other
 * body, including a system body that fits none of these patterns, falls through to "author: body",
 * with the author coloured by role. Each branch escapes its text and calls ReconvertFont after
 * setting it, so a fallback font can be applied to the final string.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using BravelandOnline.Core;
using RalteNex;
using BravelandOnline;
using Localization = RalteNex.Localization;

public class ClansPopupChatMessage : ClansPopupChatMessageBase
{
    private const int MaxMessageLength = 140;
    public Text bodyText;

    public void Configure(long id, string author, string body, DateTime timestampUtc, bool system, int role, int type, bool self)
    {
        Configure(id, timestampUtc, type, self);
        
        // Role names for Promote and Demote messages, indexed by the message's role number minus
        // one. For example, "3" selects "Elder", which is looked up as "Common.Elder".
        string[] ClansColorRole = {"Leader", "Member", "Elder", "ViceLeader"};

        if (system)
        {
            string[] arrBody;
            // "Name#Join" splits into ["Name", "Join"] and reads "Name" followed by the localized
            // "ClansPopupChat.Join". If the name itself contains '#', the split has more than two
            // parts and the message falls through to the later checks.
            if (body.EndsWith("Join") || body.EndsWith("Leave")) 
            {
                arrBody = body.Split('#');
                if (arrBody.Length == 2)
                {
                    body = string.Format("{0} {1}", arrBody[0], Localization.GetMessage("ClansPopupChat." + arrBody[1]));
                    bodyText.text = "<color=#4f4f4f>" + Escape(body) + "</color>";
                    ReconvertFont();
                    return;
                }
            }

            if (system)
            {
                arrBody = body.Split('#');
                // "A#Kick#B" is reordered to "B <Kick text> A": the third part is placed first and
                // the first part last.
                if (arrBody.Length == 3 && arrBody[1] == "Kick")
                {
                    body = string.Format("{0} {1} {2}", arrBody[2], Localization.GetMessage("ClansPopupChat.Kick"), arrBody[0]);
                    bodyText.text = "<color=#4f4f4f>" + Escape(body) + "</color>";
                    ReconvertFont();
                    return;
                }
            }

            if (system)
            {
                arrBody = body.Split('#');
                if (arrBody.Length == 2 && arrBody[1] == "Ban")
                {
                    // Ban uses a format string with the banned name in slot {0}, not a fixed word
                    // order.
                    body = string.Format(Localization.GetMessage("ClansPopupChatMessage.PlayerBanned"), arrBody[0]);
                    bodyText.text = "<color=#4f4f4f>" + Escape(body) + "</color>";
                    ReconvertFont();
                    return;
                }
            }

            if (system)
            {
                arrBody = body.Split('#');
                // "A#Promote#B#2" reads "B <Promote text> A <Rank text> Member".
                if (arrBody.Length == 4 && (arrBody[1] == "Demote" || arrBody[1] == "Promote"))
                {
                    int numberRole;
                    // Accepts only role numbers from 1 to the array length (4), so the index below
                    // stays in range. A non-number or an out-of-range value skips this branch.
                    if (Int32.TryParse(arrBody[3], out numberRole) && numberRole >= 1 && numberRole <= ClansColorRole.Length) 
                    {
                        body = string.Format("{0} {1} {2} {3} {4}", arrBody[2],
                            Localization.GetMessage("ClansPopupChat." + arrBody[1]), arrBody[0],
                            Localization.GetMessage("ClansPopupChat.Rank"), Localization.GetMessage("Common." + ClansColorRole[numberRole - 1]));

                        bodyText.text = "<color=#4f4f4f>" + Escape(body) + "</color>";
                        ReconvertFont();
                        return;
                    }
                }
            }
        }

        // The fallback for ordinary chat and for unmatched system bodies. The author colour comes
        // from Tables.ClansColorRole indexed by role, and both author and body are escaped.
        bodyText.text = "<color=#" 
            + Tables.ClansColorRole[role].ToHex() 
            + ">" + Escape(author) + ":</color> "
            + Escape(body);
        ReconvertFont();
    }
}
