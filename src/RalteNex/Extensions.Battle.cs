namespace RalteNex
{
	public static partial class Extensions
	{
		/// <summary>The stack an animation's extra parameter names: the stack itself, or the one on the tile.</summary>
		public static CreatureStack AsCreatureStack(this object obj)
		{
			var stack = obj as CreatureStack;
			if (stack != null)
			{
				return stack;
			}
			var tile = obj as FieldTile;
			return tile != null ? tile.creature : null;
		}

		/// <summary>The tile an animation's extra parameter names: the tile itself, or the stack's.</summary>
		public static FieldTile AsFieldTile(this object obj)
		{
			var tile = obj as FieldTile;
			if (tile != null)
			{
				return tile;
			}
			var stack = obj as CreatureStack;
			return stack != null ? stack.tile : null;
		}
	}
}
