/*
 * Helpers that replace the referenced array with a new one, one item shorter or longer; other
 * holders keep the old array.
 */
using System;

public static class PPArray
{
	public static void RemoveAt<T>(ref T[] array, int index)
	{
		var result = new T[array.Length - 1];
		Array.Copy(array, 0, result, 0, index);
		Array.Copy(array, index + 1, result, index, array.Length - index - 1);
		array = result;
	}

	public static void Append<T>(ref T[] array, T item)
	{
		// A null array is treated as empty.
		int length = array == null ? 0 : array.Length;
		Array.Resize(ref array, length + 1);
		array[length] = item;
	}
}
