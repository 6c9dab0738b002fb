using LitJson;

namespace RalteNex
{
	/// <summary>
	/// An install-tracking value (store, source, channel...) with the priority of where it came from: a value of
	/// higher priority is kept over one of lower. Kept in JSON as {"value": ..., "priority": ...}, or null when unset.
	/// </summary>
	public struct TrackingValue
	{
		readonly string _value;
		readonly int _priority;

		public TrackingValue(string value, int priority)
		{
			_value = value;
			_priority = priority;
		}

		public int GetPriority()
		{
			return _priority;
		}

		public static explicit operator string(TrackingValue tracking)
		{
			return tracking._value;
		}

		public static implicit operator TrackingValue(JValue json)
		{
			var obj = json as JObject;
			return obj != null ? new TrackingValue(obj.String("value"), obj.Int("priority")) : new TrackingValue();
		}

		public static implicit operator JValue(TrackingValue tracking)
		{
			if (tracking._value == null)
			{
				return null;
			}
			var json = new JObject(2);
			json["value"] = tracking._value;
			json["priority"] = tracking._priority;
			return json;
		}
	}
}
