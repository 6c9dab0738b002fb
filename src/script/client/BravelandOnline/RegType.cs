/*
 * Registration choice: NewGame or Register.
 */
namespace BravelandOnline
{
	public enum RegType
	{
		NewGame,
		Register
	}
}
