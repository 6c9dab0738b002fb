/*
 * Load result that adds a session token, a data-presence flag, an importance check and player
 * recovery.
 */
namespace BravelandOnline.Core
{
	public interface ISaveManagerLoadResult : ISaveManagerResult
	{
		string SessionToken { get; }
		bool HasData { get; }

		bool CheckImportant();

		PlayerReadResult RecoverPlayer(Player p, RemoteRequestUnsecure request);
	}
}
