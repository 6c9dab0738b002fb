/*
 * Shows a grey notice that one player sent a creature to another. It is built from a '#'-separated
 * body whose first three parts are the sender, the receiver and a creature name. The creature's
 * title, or its class name when the title is blank, fills the localized sentence.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Localization = RalteNex.Localization;
using BravelandOnline.Core;
using RalteNex;

public class ClansPopupChatMessageNotify : ClansPopupChatMessageBase
{   
    public Text bodyText;

    public void Configure(long id, string author, string body, DateTime timestampUtc, int type, bool self)
    {
        Configure(id, timestampUtc,  type, self);

        string[] arrBody = body.Split('#');
        string userName = arrBody[0];
        string friendName = arrBody[1];
        
        var creature = CreatureMetadata.Find(arrBody[2]);
        var creatureTitle = creature.title.IfWhiteSpace(creature.className);
        var translation = Localization.GetMessage("ClansPopupChatMessageNotify.HeSendHim");

        // Format arguments are sender, receiver, then creature title.
        body = string.Format(translation, userName, friendName, creatureTitle);
        bodyText.text = "<color=#4f4f4f>" + Escape(body) + "</color>";
        ReconvertFont();
    }
}
