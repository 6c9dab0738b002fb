namespace RalteNex
{
	/// <summary>
	/// Hands out the clock of each part of the game.
	/// </summary>
	public class TimeManager : AutoSingletonBehaviour<TimeManager>
	{
		public enum Controller
		{
			BATTLE_SCENE,
		}

		readonly TimeController[] _controllers = { new TimeController() };

		public TimeController GetController(Controller controller)
		{
			return _controllers[(int)controller];
		}
	}
}
