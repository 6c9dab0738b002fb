/*
 * A chat entry for a clan duel. Configure shows either the finished result, with the duel panel
 * hidden, or an open invitation with the author and rank. The message id is kept as the clan duel
 * id. The button opens a DuelStartPopup whose start callback launches PvP matching for that duel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using BravelandOnline.Core;
using Localization = RalteNex.Localization;
using BravelandOnline;


public class ClansPopupChatMessageDuel : ClansPopupChatMessageBase
{
    private static string _authorColor = "<color=#4f4f4f>";

    public Text descriptionText;
    public Button duelButton;
    public Text duelButtonText;
    public Text authorText;
    public Text rankText;
    public Text bodyText;
    public GameObject duelPanel;
    public DuelStartPopup duelStartPopupPrototype;
    public Action OnComplete;
    /// <summary>
    /// The message id, reused as the duel to join when matching starts.
    /// </summary>
    private long _clanDuelId; 

    public void Configure(long id, string author, int authorRank, string enemy, bool isWin, bool isSelf, bool isOver, DateTime timeStampUtc, int type, bool self)
    {
        Configure(id, timeStampUtc,  type, self);

        // Clears old listeners so exactly one handler is attached below.
        duelButton.onClick.RemoveAllListeners();
        _clanDuelId = id;

        duelButtonText.text = Localization.GetMessage("NodeEventCooldownPopup.ContentAvailable0");
        if (isOver)
        {
            duelPanel.SetActive(false);
            // The format receives the winner first and the loser second. When isWin is true, the
            // author beat the enemy; otherwise the order is reversed.
            bodyText.text = string.Format(Localization.GetMessage("ClansPopupChatMessageDuel.Win"), isWin ? author : enemy, isWin ? enemy : author);
            LayoutElement tmpLayout;
            tmpLayout = base.GetComponent<LayoutElement>();
            //Lower messagearea min height
            tmpLayout.minHeight = 32;
        }
        else {
            duelPanel.SetActive(true);
            // The self case sets only the author line; rank and description keep whatever they
            // already hold.
            if (isSelf) {
                authorText.text = Localization.GetMessage("ClansPopupChatMessageDuel.YouAskDuel");
            }
            else {
                authorText.text = _authorColor + author + "</color>";
                rankText.text = authorRank.ToString();
                descriptionText.text = Localization.GetMessage("ClansPopupChatMessageDuel.InviteToDuel");
            }
        }

        // The listener is attached in both the finished and the open case.
        duelButton.onClick.AddListener(() => {
            OnDuelPressed();
        });

        ReconvertFont();
    }

    private void OnDuelPressed()
    {
        var popup = (DuelStartPopup)Popup.Spawn(duelStartPopupPrototype);
        // Hides the leadership trim object and its comment in the spawned popup before the player
        // starts.
        popup.trimLeadershipObject.gameObject.SetActive(false);
        popup.trimLeadershipCommentObject.gameObject.SetActive(false);
        popup.onStart = () => {
            // Matching receives the stored clan duel id among its arguments.
            BravelandOnline.PvpMatchingPopup.Create(new DuelsMatching(true, null, _clanDuelId, false, null, true));
        };
    }
    
}
