/*
 * Tracks a countdown of blessing time that, while above zero, multiplies xp, gold and item
 * resource gains by 1.5. Step drains it, and when it reaches zero it fires onChangeState and logs
 * an end action; AddTime fires the event when time is added to an empty blessing.
 */
using System;
using LitJson;
using PPTech;
using RalteNex;

namespace BravelandOnline.Core
{
	public class BLessing
	{
		public const float MaxTimeBlessing = 2592000 * 2;
		private float _time;
		public Event onChangeState = new Event();

		public bool hasBlessing
		{
			get
			{
				return _time > 0;
			}
		}

		public float time
		{
			get
			{
				return _time;
			}
		}

		public void Step(float dt)
		{
			if (!hasBlessing)
				return;
			_time -= dt;
			if (_time <= 0)
			{
				_time = 0;
				onChangeState.Fire();
				GlobalSingleton<Player>.current.LogAction("blessing.end", new JObject(2) { { "date", DateTime.Now }, { "timezone", TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).ToString() } });
			}
		}

		public void AddTime(float time)
		{
			this._time += time;
			// After adding, _time <= time holds only if the balance was zero or less before, so
			// this catches the start of a blessing.
			if(this._time <= time)
				onChangeState.Fire();
		}
		
		public bool CanAddTime(float time)
		{
			// Rejects zero or negative amounts and totals above MaxTimeBlessing.
			if(time <= 0 || this._time + time > MaxTimeBlessing)
				return false;
			return true;
		}

		public void WriteJson(JObject data)
		{
			if (_time > 0)
				data["time"] = _time;
		}

		public void ReadJson(JObject data)
		{
			if (data == null)
				_time = 0;
			_time = data.Float("time", 0);
		}
		
		public float UpdateXp(float xpCount)
		{
			if(hasBlessing)
				return xpCount * 1.5f;
			return xpCount;
		}
		
		public float UpdateGold(float goldCount)
		{
			if(hasBlessing)
				return goldCount * 1.5f;
			return goldCount;
		}
		
		public float UpdateItemResources(int count)
		{
			if(hasBlessing)
				return count * 1.5f;
			return count;
		}
	}
}
