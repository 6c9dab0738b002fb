/*
 * Builds tracking requests for four named events. Each one sends the player's id, registration
 * method, level, purchase totals and the install, new-game and registration times to the track
 * servers under the track action. The returned WapSmsKeyRequest has only signed its form, so the
 * caller must iterate it, for example as a coroutine, to send anything.
 */
using UnityEngine;
using System.Collections.Generic;
using RalteNex;

namespace BravelandOnline
{
    public static class WapSmsKeyTracking
    {
        public static WapSmsKeyRequest Install ()
        {
            return Request ("install");
        }

        public static WapSmsKeyRequest Training ()
        {
            return Request ("training");
        }

        public static WapSmsKeyRequest Register ()
        {
            return Request ("register");
        }

        public static WapSmsKeyRequest Visit ()
        {
            return Request ("visit");
        }

        private static WapSmsKeyRequest Request (string eventName)
        {
            var player = GlobalSingleton<Core.Player>.current;
            var cache = player.cache;
            // Uses the loaded player's id when content is present and the id is nonzero, otherwise
            // the cached id; a null cached id goes out as an empty string.
            var uid = (player.hasContent && player.userId != 0) ? player.userId.ToString () : cache.userId;
            var registerProvider = RegisterProvider.GetRegisterProvider (cache.registerType);
            // none is sent when no provider is found for the cached register type.
            var auth = (registerProvider != null) ? registerProvider.trackingCode : "none";

            // Level is sent as 0 until player content is loaded.
            var level = player.hasContent ? player.level : 0;
            var purchased = cache.purchases;
            var money = cache.purchasedDiamonds;

            var itime = Utilities.ToUnixTime (GameConfig.installationTimeUtc);
            var ttime = Utilities.ToUnixTime (cache.newGameTimeUtc);
            var rtime = Utilities.ToUnixTime (cache.registerTimeUtc);

            var parameters = new List<KeyValuePair<string, string>> ();
            parameters.Add (new KeyValuePair<string, string> ("event", eventName));
            parameters.Add (new KeyValuePair<string, string> ("uid", uid ?? string.Empty));
            parameters.Add (new KeyValuePair<string, string> ("auth", auth ?? string.Empty));
            parameters.Add (new KeyValuePair<string, string> ("level", level.ToString ()));
            parameters.Add (new KeyValuePair<string, string> ("purchases", purchased.ToString ()));
            parameters.Add (new KeyValuePair<string, string> ("summa", money.ToString ()));
            parameters.Add (new KeyValuePair<string, string> ("itime", itime.ToString ()));
            parameters.Add (new KeyValuePair<string, string> ("ttime", ttime.ToString ()));
            parameters.Add (new KeyValuePair<string, string> ("rtime", rtime.ToString ()));

            return new WapSmsKeyRequest (GameConfig.server.trackProject, GameConfig.server.GetTrackServers (), GameConfig.server.trackSecret, "track", parameters);
        }
    }
}
