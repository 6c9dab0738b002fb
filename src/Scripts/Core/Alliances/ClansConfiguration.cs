/*
 * Parses a list of clans and the player's own clan from one JSON object, and also holds static
 * permission tables for promoting, demoting and kicking. Clans and ClanParticipant entries are
 * value types filled in place inside arrays sized to the input. The clans array stays null when
 * "clans" is absent or empty, and clan stays null when there is no "clan" object.
 */
using System;
using RalteNex;
using LitJson;
using UnityEngine;

namespace BravelandOnline.Core
{
  public class Clan
  {
    public ClanParticipant[] participants;
    public string name;
    public int minRating;
    public ClanEntryType entry;
    public int laws;
  }

  public class ClansConfiguration
  {
    /// <summary>
    /// Each of the three tables has five entries and is read by index. NotAllowed marks an index at
    /// which that action has no permission; demotion is allowed only at the last two indexes.
    /// </summary>
    public static readonly ClanPermissions[] PermissionPromote = new ClanPermissions[]
    {
      ClanPermissions.PromoteCandidate,
      ClanPermissions.NotAllowed,
      ClanPermissions.PromoteMember,
      ClanPermissions.PromoteElder,
      ClanPermissions.PromoteViceLeader
    };

    public static readonly ClanPermissions[] PermissionDemote = new ClanPermissions[]
    {
      ClanPermissions.NotAllowed,
      ClanPermissions.NotAllowed,
      ClanPermissions.NotAllowed ,
      ClanPermissions.DemoteElder,
      ClanPermissions.DemoteViceLeader };

    public static readonly ClanPermissions[] PermissionKick = new ClanPermissions[]
    {
      ClanPermissions.KickCandidate,
      ClanPermissions.NotAllowed,
      ClanPermissions.KickMember,
      ClanPermissions.KickElder,
      ClanPermissions.KickViceLeader
    };

    public Clans[] clans;
    public Clan clan;

    public ClansConfiguration(JObject json)
    {
      JArray array = json.Array("clans");
      if (array != null && array.Count > 0)
      {
        clans = new Clans[array.Count];
        for (var i = 0; i < array.Count; i++)
        {
          JValue c = array[i];
          clans[i].name = c.String("name");
          clans[i].rating = c.Int("rating");
          clans[i].size = c.Int("size");
          clans[i].minRating = c.Int("minRating");
          // Integer codes are cast to the enum without a range check, so an out-of-range code is
          // kept as a bare number. The list entries use the "type" key, while the player's own
          // clan uses "entry".
          clans[i].type = (ClanEntryType)c.Int("type");
        }
      }
      JObject clanData = json.Object("clan");
      if (clanData != null)
      {
        clan = new Clan();
        clan.name = clanData.String("name");
        clan.minRating = clanData.Int("minRating");
        clan.entry = (ClanEntryType)clanData.Int("entry");
        clan.laws = clanData.Int("laws");
        JArray participants = clanData.Array("participants");
        if (participants != null && participants.Count > 0)
        {
          clan.participants = new ClanParticipant[participants.Count];
          for (var i = 0; i < participants.Count; i++)
          {
            var p = participants[i];
            clan.participants[i].name = p.String("name");
            clan.participants[i].rating = p.Int("rating");
            clan.participants[i].stars = p.Int("stars");
            clan.participants[i].role = (ClanRole)p.Int("role");
          }
        }
      }
    }
  }
}
