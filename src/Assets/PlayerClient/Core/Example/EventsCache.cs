/*
 * Holds the list of game events read from an "available" JSON array and writes it back in the same
 * shape. ReadJson replaces the list only when that key holds an array, and Reset clears it.
 */
using System;
using System.Collections.Generic;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline.Core
{
	public class EventsCache
	{
		public EventsCache()
		{
			this.events = new List<EventsInfoCache>();
		}

		/// <summary>
		/// Список событий в игре
		/// с id
		/// дата активации
		/// дата окончания
		/// group - группа отображения у фронта
		/// тип для фронта
		/// </summary>
		public List<EventsInfoCache> events { get; private set; }

		public void ReadJson(JObject obj, bool update)
		{
			JValue available;
			// If "available" is missing or not an array, the current list is kept as it is.
			if (obj.TryGetValue("available", out available) && available.ValueType == JValueType.Array)
			{
				this.events.Clear();
				available.Array().Fill(this.events, (JValue v, out EventsInfoCache cache) =>
				{
					cache.id = v.Int("id");
					// A missing "from" becomes DateTime.MinValue and a missing "to" becomes
					// DateTime.MaxValue, so an entry without dates has an unbounded window.
					cache.activeFrom = v.DateTime("from", DateTime.MinValue);
					cache.activeTo = v.DateTime("to", DateTime.MaxValue);
					cache.groupId = v.Int("groupId");
					cache.type = v.String("type");

					// An entry with id 0 or below, a negative groupId or an empty type is reset to
					// default, and the callback returns false for it.
					if (cache.id <= 0 || cache.groupId < 0 || string.IsNullOrEmpty(cache.type))
					{
						cache = default(EventsInfoCache);
						return false;
					}

					return true;
				});
			}
		}

		public void Reset()
		{
			this.events.Clear();
		}

		public void WriteJson(JObject obj)
		{
			// Writes the same keys that ReadJson reads, so the output of ToJson can be passed back
			// to ReadJson.
			obj["available"] = new JArray().AddRange(this.events, delegate(EventsInfoCache cache, out JValue v)
			{
				var jo = new JObject();
				jo["id"] = cache.id;
				jo["from"] = cache.activeFrom;
				jo["to"] = cache.activeTo;
				jo["groupId"] = cache.groupId;
				jo["type"] = cache.type;
				v = jo;
				return true;
			});
		}

		public JObject ToJson()
		{
			var obj = new JObject(1);
			this.WriteJson(obj);
			return obj;
		}
	}
}
