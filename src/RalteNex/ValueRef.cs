namespace RalteNex
{
	/// <summary>
	/// A boxed value: the out-parameter of a coroutine.
	/// </summary>
	public class ValueRef<T>
	{
		public T Value { get; set; }
	}
}
