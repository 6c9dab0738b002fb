/*
 * Holds a balance in masked form together with running totals of what was earned and spent; Add
 * and Spend change the balance and the matching total.
 */
using UnityEngine;

namespace BravelandOnline {
	public struct SecurityAmount
	{
		private SecurityInt _value;
		private int _earned;
		private int _spent;

		public SecurityAmount(int value, int earned, int spent)
		{
			_value = (SecurityInt)value;
			_earned = earned;
			_spent = spent;
		}

		public bool isEmpty
		{
			get
			{
				return (int)_value == 0 && _earned == 0 && _spent == 0;
			}
		}

		public int earned { get { return _earned; } }

		public int spent { get { return _spent; } }

		public void Add (int value)
		{
			_value = (SecurityInt)((int)_value + value);
			_earned += value;
		}

		public void Spend (int value)
		{
			// There is no lower bound, so the balance can go negative. Example: start at 10, Add
			// 5, Spend 3 gives 12 with earned 5 and spent 3.
			_value = (SecurityInt)((int)_value - value);
			_spent += value;
		}

		public static implicit operator int (SecurityAmount d)
		{
			return (int)d._value;
		}
	}
}
