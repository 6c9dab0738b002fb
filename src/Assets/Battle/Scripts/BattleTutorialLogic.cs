/*
 * Base component for scripted battle tutorials. Subclasses yield BattleTutorialState steps from
 * Logic, and GetMessage resolves localized tutorial text.
 */
using System.Collections.Generic;
using UnityEngine;
using PPTech;
using RalteNex;

public abstract class BattleTutorialLogic : MonoBehaviour
{
	public const float DefaultWaitTime = 3f;
	public const float LongWaitTime = 180f;

	public BattleScene scene { get; set; }
	public string className;

	public abstract IEnumerator<BattleTutorialState> Logic();

	public static string GetMessage(string id)
	{
		const string TapOption = ".Tap";

		string result;
		// A message id with a ".Tap" suffix takes precedence when it exists. Otherwise the base
		// message is used, with {ClickTapCapImp} replaced by the Common.TapCapImp text.
		if (!Localization.TryGetMessage(id + TapOption, out result)) {
			var cap = Localization.GetMessage("Common.TapCapImp");
			result = Localization.GetMessage(id).Replace("{ClickTapCapImp}", cap);
		}
		return result;
	}
}
