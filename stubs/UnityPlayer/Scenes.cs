// The start (Unity's player and build settings can't be had here): the game's scene table, each scene name with the
// root it is made from, in the order of the build's scene list. A screen class gets a GameObject of its own with
// blank children for its reference fields; the world map and the battle come from their prefab data.
using System;
using BravelandOnline;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityPlayer
{
	public static class Scenes
	{
		public static void Register()
		{
			EngineHost.RegisterScene("loader", typeof(LoaderScreen));
			EngineHost.RegisterScene("update_os", typeof(UpdateOsScreen));
			EngineHost.RegisterScene("update_game", typeof(UpdateGameScreen));
			EngineHost.RegisterScene("lobby", typeof(LobbyScreen));
			EngineHost.RegisterScene("license", typeof(LicenseGameScreen));
			EngineHost.RegisterScene("main", typeof(CityScreen));
			EngineHost.RegisterScene("adventure", Prefab("World/AdventureWorldMap"));
			EngineHost.RegisterScene("battle_start", Prefab("Battle/BattleStart"));
			EngineHost.RegisterScene("battle*", Prefab("Battle/BattleScene"));
			EngineHost.RegisterScene("arena*", Prefab("Battle/BattleScene"));
			EngineHost.RegisterScene("dev_tools", typeof(DevToolsScreen));
			EngineHost.RegisterScene("comics_start", typeof(ComicsScreenStart));
			EngineHost.RegisterScene("comics_final", typeof(ComicsScreenFinal));
			EngineHost.RegisterScene("change_resolution", typeof(ChangeResolutionScreen));
		}

		// A scene laid out in a prefab: its objects stand in the scene under their own names.
		static Action Prefab(string path)
		{
			return () =>
			{
				var prefab = Resources.Load<GameObject>(path);
				Object.Instantiate(prefab).name = prefab.name;
			};
		}
	}
}
