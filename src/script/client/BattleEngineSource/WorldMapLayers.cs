/*
 * Keeps the fixed float depth values for world map layers together in one place.
 */
namespace BravelandOnline
{
	public static class WorldMapLayers
	{
		public const float Background     = 150f;
		/// <summary>
		/// Patches take the range from 149 down to 145, between Background at 150 and Roads at 110.
		/// </summary>
		public const float PatchesStart   = 149f;
		public const float PatchesEnd     = 145f;
		public const float Nodes          = 100f;
		public const float Roads          = 110f;
		/// <summary>
		/// Objects take the range from 50 down to 40.
		/// </summary>
		public const float ObjectsStart   = 50f;
		public const float ObjectsEnd     = 40f;
		public const float UI             = 30f;
		/// <summary>
		/// Chat is 35 and UI is 30, so these depths do not follow declaration order.
		/// </summary>
		public const float Chat           = 35f;
		public const float Popup          = 20f;
		public const float AdditionalPopupZ = 3f;
		public const float Tutorial       = 10f;
		public const float Fader          = 5f;
	}
}
