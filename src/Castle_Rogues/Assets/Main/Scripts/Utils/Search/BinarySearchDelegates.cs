using System.Collections.Generic;

/// <summary>
/// Delegate which compare with list element with <paramref name="index"/> as a passed <typeparamref name="ValueType"/> argument
/// </summary>
public delegate int BinarySearchIndexComparer<ItemType, ValueType>(IList<ItemType> list, int index, ValueType value);
