/*
 * Keeps a clan's state in memory, filled from JSON objects and written back to JSON. ReadJson
 * applies only the keys present, so partial updates keep earlier values, and Reset returns the
 * object to an empty clan. The chest table and the chat limits fall back to built-in defaults
 * whenever no value has been read. ToJson writes those settings only when a value was read, so a
 * round trip through ToJson and ReadJson never stores the defaults. After every read the two
 * message ids are kept in order.
 */
using System;
using LitJson;
using UnityEngine;

namespace BravelandOnline.Core
{
    public class ClansCache
    {
        /// <summary>
        /// Default chat timeouts, returned by chatTimeouts until a chatTimeouts array has been read
        /// or after Reset.
        /// </summary>
        private static readonly float[] ChatTimeouts = new[] { 20.0f, 20.0f, 20.0f, 60f, 60f * 5, 60f * 15, 60f * 60 };

        public int id { get; private set; }
        public ClanRole role { get; private set; }
        public ClanPermissions permissions { get; private set; }
        public string name { get; private set; }
        public string locale { get; private set; }
        public int stars { get; private set; }
        public int playerStars { get; private set; }
        public int rating { get; private set; }
        public int maxSize { get; private set; }
        /// <summary>
        /// Settable from outside, but ReadJson clamps lastIdMessages down to maxIdMessages after
        /// each read, or zeroes both when the clan id changes.
        /// </summary>
        public long lastIdMessages { get; set; }
        public long maxIdMessages { get; set; }

        /// <summary>
        /// Default chest star thresholds, returned by chestsTable while _chestsTable is null.
        /// </summary>
        private static readonly int[] ClanChestCountStars = { 150, 500, 1000, 2000, 3000 };
        private int[] _chestsTable;
        public int[] chestsTable { get { return _chestsTable ?? ClanChestCountStars; } set { _chestsTable = value; } }

        private float[] _chatTimeouts;
        public float[] chatTimeouts { get { return _chatTimeouts ?? ChatTimeouts; } set { _chatTimeouts = value; } }

        private int? _chatMessagesPerPeriod;
        /// <summary>
        /// Falls back to 5 when unset and never returns less than 1, so a read value of 0 or -3
        /// yields 1.
        /// </summary>
        public int chatMessagesPerPeriod { get { return Mathf.Max(1, _chatMessagesPerPeriod ?? 5); } set { _chatMessagesPerPeriod = value; } }

        private float? _chatMessagesPeriod;
        /// <summary>
        /// Falls back to 60 when unset, and a negative read value comes back as 0.
        /// </summary>
        public float chatMessagesPeriod { get { return Mathf.Max(0, _chatMessagesPeriod ?? 60); } set { _chatMessagesPeriod = value; } }

        /// <summary>
        /// Nulling the backing fields makes the four settings properties return their defaults
        /// again.
        /// </summary>
        public void Reset()
        {
            this.id = 0;
            this.stars = 0;
            this.rating = 0;
            this.name = string.Empty;
            this.locale = string.Empty;
            this.maxSize = 0;
            this.lastIdMessages = 0;
            this.maxIdMessages = 0;
            this.role = ClanRole.Candidate;
            this.permissions = ClanPermissions.None;
            this._chestsTable = null;
            this._chatTimeouts = null;
            this._chatMessagesPerPeriod = null;
            this._chatMessagesPeriod = null;
        }

        public void ReadJson(JObject obj, bool update)
        {
            // Decided before id is overwritten, because the test compares the stored id with the
            // incoming one.
            var messagesClear = false;
            JValue a;
            if (obj.TryGetValue("id", out a))
            {
                // Counters are cleared only on a switch between two different non-zero ids with a
                // positive incoming lastIdMessages; a read while the stored id is 0 keeps the
                // incoming ids.
                if (this.id != 0 && a.Int() != this.id && ((JObject)obj).Long("lastIdMessages") > 0)
                {
                    messagesClear = true;
                }
                this.id = a.Int();
            }
            if (obj.TryGetValue("name", out a))
            {
                this.name = a.String() ?? string.Empty;
            }
            if (obj.TryGetValue("locale", out a))
            {
                this.locale = a.String() ?? string.Empty;
            }
            if (obj.TryGetValue("stars", out a))
            {
                this.stars = a.Int();
            }
            if (obj.TryGetValue("playerStars", out a))
            {
                this.playerStars = a.Int();
            }
            if (obj.TryGetValue("rating", out a))
            {
                this.rating = a.Int();
            }
            if (obj.TryGetValue("role", out a))
            {
                this.role = (ClanRole)a.Int();
            }
            if (obj.TryGetValue("permissions", out a))
            {
                this.permissions = (ClanPermissions)a.Int();
            }
            if (obj.TryGetValue("maxSize", out a))
            {
                this.maxSize = a.Int();
            }
            if (obj.TryGetValue("lastIdMessages", out a))
            {
                this.lastIdMessages = a.Long();
            }
            if (obj.TryGetValue("maxIdMessages", out a))
            {
                this.maxIdMessages = a.Long();
            }
            // A present array replaces the whole table, so an empty array gives an empty table
            // rather than the defaults.
            if (obj.TryGetValue("chestsTable", out a))
            {
                var arr = a.Array();
                this._chestsTable = new int[arr.Count];
                for (int i = 0; i < arr.Count; i++)
                {
                    this._chestsTable[i] = arr[i].Int();
                }
            }
            // Same replacement rule as the chest table: a present array, even an empty one, hides
            // the default timeouts.
            if (obj.TryGetValue("chatTimeouts", out a))
            {
                var arr = a.Array();
                this._chatTimeouts = new float[arr.Count];
                for (int i = 0; i < arr.Count; i++)
                {
                    this._chatTimeouts[i] = arr[i].Float();
                }
            }
            if (obj.TryGetValue("chatMessagesPerPeriod", out a))
            {
                this._chatMessagesPerPeriod = a.Int();
            }
            if (obj.TryGetValue("chatMessagesPeriod", out a))
            {
                this._chatMessagesPeriod = a.Float();
            }
            // Runs after all keys are read so the clamp sees both new ids together; for example
            // lastIdMessages 120 with maxIdMessages 100 becomes 100.
            if (messagesClear)
            {
                this.lastIdMessages = 0;
                this.maxIdMessages = 0;
            }
            else if (this.lastIdMessages > this.maxIdMessages)
            {
                this.lastIdMessages = this.maxIdMessages;
            }
        }

        /// <summary>
        /// The core fields are always written, while the four optional settings appear only when a
        /// value was read.
        /// </summary>
        public JObject ToJson()
        {
            var obj = new JObject
            {
                {"id", this.id},
                {"name", this.name},
                {"locale", this.locale},
                {"stars", this.stars},
                {"rating", this.rating},
                {"role", (int)this.role},
                {"permissions", (int)this.permissions},
                {"maxSize", this.maxSize},
                {"lastIdMessages", this.lastIdMessages},
                {"maxIdMessages", this.maxIdMessages}
            };
            if (this._chestsTable != null)
            {
                obj["chestsTable"] = new JArray(this._chestsTable.Length).AddRange(this._chestsTable, (int v, out JValue j) => { j = v; return true; });
            }
            if (this._chatTimeouts != null)
            {
                obj["chatTimeouts"] = new JArray(this._chatTimeouts.Length).AddRange(this._chatTimeouts, (float v, out JValue j) => { j = v; return true; });
            }
            if (this._chatMessagesPerPeriod != null)
            {
                obj["chatMessagesPerPeriod"] = this._chatMessagesPerPeriod.Value;
            }
            if (this._chatMessagesPeriod != null)
            {
                obj["chatMessagesPeriod"] = this._chatMessagesPeriod.Value;
            }
            return obj;
        }
    }
}
