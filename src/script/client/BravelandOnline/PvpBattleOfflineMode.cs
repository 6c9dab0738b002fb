/*
 * Flags for local or remote disconnect and surrender, with values 1, 2, 4 and 8.
 */
using System;

namespace BravelandOnline
{
	[Flags]
	public enum PvpBattleOfflineMode
	{
		None = 0,

		LocalDisconnect = 1,
		LocalSurrender = 2,

		RemoteDisconnect = 4,
		RemoteSurrender = 8,
	}
}
