/*
 * Ranged action that can miss at range. BeforeAction rolls missChance only outside proximity, and
 * GetAverageDamage scales the base estimate by the chance to hit.
 */
using FixMath.NET;
using RalteNex;

public class ActionRangedMiss : ActionRanged
{
	public float missChance;

	[PPSoundAlias]
	public string applySound;

	private PPSound _applySound;

	private void Awake()
	{
		this._applySound = GlobalSingleton<PPSoundManager>.current.RequestSound(this.applySound);
	}

	private void OnDestory()
	{
		GlobalSingleton<PPSoundManager>.current.ReleaseSound(this._applySound);
	}

	protected override void BeforeAction(FieldTile target, ref ActionState state)
	{
		// A missChance of 1 or more always misses without a roll, and 0 or less never misses;
		// proximity attacks ignore it.
		if (!this.inProximity && this.missChance > 0f && (this.missChance >= 1f || SingletonBehaviour<BattleScene>.current.random.value < this.missChance))
		{
			state.result = ActionResult.Miss;
		}
		// The apply sound plays only for ranged shots that did not miss.
		if (state.result == ActionResult.None && !this.inProximity)
		{
			GlobalSingleton<PPSoundManager>.current.PlaySound(this._applySound);
		}
	}

	public override Fix64 GetAverageDamage(CreatureStack enemy)
	{
		Fix64 factor;
		// Clamps missChance to 0..1 before use; for example, 0.25 keeps 75% of the base average.
		if (this.missChance < 0f)
		{
			factor = Fix64.Zero;
		}
		else if (this.missChance > 1f)
		{
			factor = Fix64.One;
		}
		else
		{
			factor = Utilities.ToFix64(this.missChance);
		}
		return (Fix64.One - factor) * base.GetAverageDamage(enemy);
	}
}
