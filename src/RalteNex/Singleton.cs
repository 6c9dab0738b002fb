namespace RalteNex
{
	/// <summary>
	/// A plain global singleton: Self.current, made on first use.
	/// </summary>
	public class Singleton<T> : GlobalSingleton<T> where T : Singleton<T>
	{
	}
}
