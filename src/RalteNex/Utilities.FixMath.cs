using FixMath.NET;
using LitJson;

namespace RalteNex
{
	public static partial class Utilities
	{
		public static Fix64 ToFix64(this float value)
		{
			return (Fix64)value;
		}

		/// <summary>The number for a JSON log.</summary>
		public static JValue ToJson(this Fix64 value)
		{
			return (double)value;
		}
	}
}
