using UnityEngine;

namespace RalteNex
{
	/// <summary>
	/// Settings made for the platform the game runs on: the frame rate.
	/// </summary>
	public class PlatformConfiguration : GlobalSingleton<PlatformConfiguration>
	{
		protected override void DoAwake()
		{
			SetFps(PlatformConfigurationFps.DEFAULT);
		}

		public void SetFps(PlatformConfigurationFps fps)
		{
			Application.targetFrameRate = fps == PlatformConfigurationFps.FPS_60 ? 60 : -1;
		}
	}
}
