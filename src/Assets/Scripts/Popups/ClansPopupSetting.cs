/*
 * Popup for acting on one clan member: promote, demote or kick. Before OnConfigure runs, the
 * opener sets the member's name, id and role, its own role, its permission flags in law, and the
 * clan popup to update. OnConfigure then enables each button from the permission tables. Each tap
 * sets _locking and asks for confirmation. On Yes it runs ChangeRoleCoroutine, which sends the
 * action, shows a result alert, updates the clan popup's member list and closes; declining clears
 * the lock so another action can start. The running coroutine is stored so OnDestroy can stop it.
 */
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using PPTech;
using System;
using System.Collections;
using UnityEngine;
using RalteNex;


/// <summary>
/// Клановый попап участника
/// </summary>
public class ClansPopupSetting : Popup
{
    public PPSpriteButton closeButton;

    public PPSpriteButton promoteButton;
    public PPSpriteButton demoteButton;
    public PPSpriteButton kickButton;

    public PPTextMesh nameText;
    public PPTextMesh roleText;

    /// <summary>
    /// Filled by the opener before configuration; OnConfigure reads the name, role and law straight
    /// away.
    /// </summary>
    [NonSerialized]
    public ClansPopupClan popupClan;
    [NonSerialized]
    public string changedPlayerName;
    [NonSerialized]
    public ClanRole changedPlayerRole;
    [NonSerialized]
    public int changedPlayerId;
    [NonSerialized]
    public ClanRole playerCurrentRole;
    [NonSerialized]
    public ClanPermissions law;
    IEnumerator _changeRoleCoroutine;  // текущий запрос действия со соклановцем
    /// <summary>
    /// Set when a confirmation opens and cleared on decline or when the coroutine ends, so only one
    /// action runs at a time.
    /// </summary>
    bool _locking;


    protected override void OnConfigure()
    {
        closeButton.Tap = CloseHandler;

        nameText.text = Utilities.ScaleStringWidth(changedPlayerName, 18);
        // The role's enum value indexes the colour table.
        roleText.color = Tables.ClansColorRole[(int)changedPlayerRole];
        roleText.text = Localization.GetMessage("Common." + changedPlayerRole.ToString());

        promoteButton.IsEnabled = isAllowedPromote();
        demoteButton.IsEnabled = isAllowedDemote();
        kickButton.IsEnabled = isAllowedKick();

        promoteButton.Tap = OnTapPromoteButton;
        demoteButton.Tap = OnTapDemoteButton;
        kickButton.Tap = OnTapKickButton;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (_changeRoleCoroutine != null)
            StopCoroutine(_changeRoleCoroutine);
    }

    // проверка возможности понизить участника b в кланах
    private bool isAllowedDemote()
    {
        // Each permission table maps the target member's role to the permission needed to act on
        // it. NotAllowed blocks the action outright; otherwise the caller's law must share a bit
        // with that entry. Example: if demoting the target's role needs a flag the caller has in
        // law, the AND is nonzero and the button is enabled.
        return ClansConfiguration.PermissionDemote[(int)changedPlayerRole] != ClanPermissions.NotAllowed &&
            (law & ClansConfiguration.PermissionDemote[(int)changedPlayerRole]) != 0;
    }

    // проверка возможности повысить участника b в кланах
    private bool isAllowedPromote()
    {
        return ClansConfiguration.PermissionPromote[(int)changedPlayerRole] != ClanPermissions.NotAllowed &&
        (law & ClansConfiguration.PermissionPromote[(int)changedPlayerRole]) != 0;
    }

    // проверка возможности выгнать участника b в кланах
    private bool isAllowedKick()
    {
        return ClansConfiguration.PermissionKick[(int)changedPlayerRole] != ClanPermissions.NotAllowed &&
            (law & ClansConfiguration.PermissionKick[(int)changedPlayerRole]) != 0;
    }

    // повысить
    private void OnTapPromoteButton(PPButtonBase b)
    {
        if (_locking)
            return;

        _locking = true;

        PromptPopup.Create(string.Format(Localization.GetMessage("ClansPopupSetting.WantToUp"), changedPlayerName)).onResult = p =>
        {
            // When a leader promotes a vice-leader, a second prompt about losing the leader role
            // is shown, and only its answer decides.
            if (playerCurrentRole == ClanRole.Leader && changedPlayerRole == ClanRole.ViceLeader)
                PromptPopup.Create(string.Format(Localization.GetMessage("ClansPopupSetting.LostClanleaderRole"), changedPlayerName)).onResult = pop =>
                {
                    if (pop.result == PromptPopupResult.Yes)
                        StartCoroutine(_changeRoleCoroutine = ChangeRoleCoroutine("promote", changedPlayerId, Player.current.cache.name));
                    else
                        _locking = false;
                };
            else 
                if (p.result == PromptPopupResult.Yes)
                StartCoroutine(_changeRoleCoroutine = ChangeRoleCoroutine("promote", changedPlayerId, Player.current.cache.name));
            else
                _locking = false;
        };
    }

    // понизить
    private void OnTapDemoteButton(PPButtonBase b)
    {
        // Demote also rechecks the permission at tap time before taking the lock.
        if (_locking || !isAllowedDemote())
            return;

        _locking = true;

        PromptPopup.Create(string.Format(Localization.GetMessage("ClansPopupSetting.WantToDown"), changedPlayerName)).onResult = p =>
        {
            if (p.result == PromptPopupResult.Yes)
                StartCoroutine(_changeRoleCoroutine = ChangeRoleCoroutine("demote", changedPlayerId, Player.current.cache.name));
            else
                _locking = false;
        };
    }

    // выгнать
    private void OnTapKickButton(PPButtonBase b)
    {
        if (_locking)
            return;

        _locking = true;

        PromptPopup.Create(string.Format(Localization.GetMessage("ClansPopupSetting.WantToExpel"), changedPlayerName)).onResult = p =>
        {
            if (p.result == PromptPopupResult.Yes)
                StartCoroutine(_changeRoleCoroutine = ChangeRoleCoroutine("kick", changedPlayerId, Player.current.cache.name));
            else
                _locking = false;
        };
    }

    // действия с соклановцем
    private IEnumerator ChangeRoleCoroutine(string action, int id, string who)
    {
        LoadingPopup loading = LoadingPopup.Create(Localization.GetMessage("ClansPopupSetting.Processing"), 0.5f);
        using (RemoteRequestSecure r = Remote.current.MemberClan(action, id))
        {
            while (r.status == RemoteRequestStatus.Working)
                yield return null;

            loading.Close();
            // Waits until the loading popup object is destroyed, using Unity's null check, so the
            // result alert opens only after the loader is gone.
            while (loading)
                yield return null;

            if (r.status == RemoteRequestStatus.Success)
            {
                // сообщение об успешном запросе
                if (action == "promote")
                    AlertPopup.Create(string.Format(Localization.GetMessage("ClansPopupSetting.Promote"), changedPlayerName));
                else if (action == "demote")
                    AlertPopup.Create(string.Format(Localization.GetMessage("ClansPopupSetting.Demote"), changedPlayerName));
                else
                    AlertPopup.Create(string.Format(Localization.GetMessage("ClansPopupSetting.Expel"), changedPlayerName));

                // обновить список участников в окне клана
                if (popupClan)
                {
                    // A kick removes the member by id. Promote and demote apply each id and role
                    // pair from the server's changes array, which may list several members.
                    if (action == "kick")
                        popupClan.KickParticipants(id);
                    else
                    {
                        var changes = r.result.Array("changes");

                        if (changes != null && changes.Count > 0)
                        {
                            for (var i = 0; i < changes.Count; i++)
                            {
                                var item = changes[i];
                                popupClan.UpdateParticipants(item.Int("id"), item.Int("role"));
                            }

                        }
                    }
                }
            }
            else
            {
                // Server error codes map to specific alerts. not_allowed and bad_state share one
                // alert, and any other code shows the network message.
                if (r.error.code == "unknown_action")
                    AlertPopup.Create(Localization.GetMessage("ClansPopupSetting.UnknownOperation"));
                else if (r.error.code == "not_found")
                    AlertPopup.Create(Localization.GetMessage("ClansPopupSetting.CantProcess"));
                else if (r.error.code == "not_allowed"  || r.error.code == "bad_state")
                    AlertPopup.Create(Localization.GetMessage("ClansPopupSetting.NotAllowed"));
                else if (r.error.code == "max_players")
                    AlertPopup.Create(Localization.GetMessage("ClansPopupSetting.FullClan"));
                else
                    AlertPopup.Create(Localization.GetMessage("ClansPopupSetting.NetworkNotReachable"));
            }
        }
        // Reached after either outcome: clears the lock and the stored coroutine, then closes the
        // popup.
        _locking = false;
        _changeRoleCoroutine = null;
        Close();
    }
}
