namespace BravelandOnline
{
	/// <summary>
	/// How a player is registered, as PlayerCache.registerType holds it and the server's status names it.
	/// </summary>
	public static class RegisterType
	{
		public const int None = 0;
		public const int Passive = 1;
		public const int GamersChoice = 2;
		public const int Facebook = 3;
		public const int Ok = 4;
	}
}
