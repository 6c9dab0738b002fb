/*
 * Holds the result of a duel that has not been reported yet. It can build the RemoteEndDuelData
 * sent for it and convert itself to and from compact JSON. When saving, optional fields are
 * written only if they differ from their defaults, and loading restores those defaults.
 */
using LitJson;

namespace BravelandOnline.Core
{
    public class PlayerPendingDuel
    {
        public int enemyId;
        public int randomId;
        public bool win;
        public bool isOnline;
        public bool ignoreRating;
        public int kills;
        /// <summary>
        /// Null means no loss factor. Negative values are dropped when saving and read back as
        /// null.
        /// </summary>
        public float? enemyLossFactor;

        public RemoteEndDuelData MakeData()
        {
            return new RemoteEndDuelData()
            {
                enemyId = enemyId,
                win = win,
                isOnline = isOnline,
                ignoreRating = ignoreRating,
                kills = kills,
                enemyLossFactor = enemyLossFactor
            };
        }

        /// <summary>
        /// Only enemyId and win are always written. For example, a lost offline duel with no kills
        /// produces just those two keys.
        /// </summary>
        public JObject ToJson()
        {
            var j = new JObject( 5 );
            j.Add( "enemyId", enemyId );
            j.Add( "win", win );

            if( isOnline )
                j["isOnline"] = isOnline;

            if( ignoreRating )
                j["ignoreRating"] = ignoreRating;

            if( kills > 0 )
                j["kills"] = kills;

            if( enemyLossFactor.HasValue && enemyLossFactor.Value >= 0.0f )
                j["enemyLossFactor"] = enemyLossFactor.Value;

            return j;
        }

        /// <summary>
        /// Resets first, then reads each field. A missing or negative loss factor comes back as
        /// null, because -1 is used as the default when the key is absent.
        /// </summary>
        public void FromJson( JObject json )
        {
            Clear();

            enemyId = json.Int( "enemyId" );
            win = json.Bool( "win" );
            isOnline = json.Bool( "isOnline" );
            ignoreRating = json.Bool( "ignoreRating" );
            kills = json.Int( "kills" );
            enemyLossFactor = json.Float( "enemyLossFactor", -1.0f );

            if( enemyLossFactor.Value < 0.0f )
                enemyLossFactor = null;
        }

        /// <summary>
        /// randomId is reset here and FromJson never reads it, so it is 0 after loading.
        /// </summary>
        public void Clear()
        {
            enemyId = 0;
            randomId = 0;
            win = false;
            isOnline = false;
            ignoreRating = false;
            kills = 0;
        }
    }
}
