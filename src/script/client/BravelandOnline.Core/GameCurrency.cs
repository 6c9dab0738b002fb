/*
 * Currencies: Gold, Diamonds and Real.
 */
namespace BravelandOnline.Core
{
	public enum GameCurrency
	{
		Gold,
		Diamonds,
		Real,
	}
}
