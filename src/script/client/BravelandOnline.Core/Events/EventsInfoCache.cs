/*
 * Cached event record with an id, an active time window, a group id and a type.
 */
using System;

namespace BravelandOnline.Core
{
	public struct EventsInfoCache
	{
		public int id;
		public DateTime activeFrom;
		public DateTime activeTo;
		public int groupId;
		public string type;
	}
}
