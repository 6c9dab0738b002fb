/*
 * Choice returned by the SN popup: Unknown, Vk, Email or Fb.
 */
namespace BravelandOnline
{
	public enum SNPopupResult
	{
		Unknown,
		Vk,
		Email,
		Fb,
	}
}
