/*
 * Abstract battle state: a scene reference plus a coroutine Logic taking a newCreature flag.
 */
using System.Collections;
using UnityEngine;

public abstract class BattleStateBase
{
	public BattleScene scene;

	public abstract IEnumerator Logic(bool newCreature);
}
