/// <summary>
/// Delegate which compare with passed <typeparamref name="ValueType"/> value
/// </summary>
public delegate int BinarySearchComparer<ItemType, ValueType>(ItemType item, ValueType value);
