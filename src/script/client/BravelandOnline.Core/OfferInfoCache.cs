/*
 * Cached offer record with identifiers, product id, parent, priority, a force flag, an active
 * window and the raw JSON object.
 */
using System;
using LitJson;

namespace BravelandOnline.Core
{
	public struct OfferInfoCache
	{
		public int id;
		public int v;
		public string type;
		public string productId;
		public int parentId;
		public int priority;
		public bool force;
		public DateTime activeFrom;
		public DateTime activeTo;
		public JObject raw;
	}
}
