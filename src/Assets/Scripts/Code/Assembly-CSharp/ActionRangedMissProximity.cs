/*
 * Ranged action that can miss, but never within proximityAccurate tiles. BeforeAction rolls
 * missChance only outside proximity and beyond that distance. GetAverageDamage applies the clamped
 * miss chance whatever the distance.
 */
using FixMath.NET;
using RalteNex;

public class ActionRangedMissProximity : ActionRanged
{
	public float missChance;

	public int proximityAccurate = 3;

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
		// Reads target.creature, so the target tile must hold a creature here.
		int distance = SingletonBehaviour<BattleScene>.current.GetDistance(target.creature.tile.index, this.owner.tile.index, null);
		// A miss needs all of these: not in proximity, a positive chance that is certain or won by
		// the roll, and a distance above proximityAccurate. With the default 3, distance 3 always
		// hits and 4 may miss. The roll comes before the distance test, so it draws a random value
		// even for close targets.
		if (!this.inProximity && this.missChance > 0f && (this.missChance >= 1f || SingletonBehaviour<BattleScene>.current.random.value < this.missChance) && distance > this.proximityAccurate)
		{
			state.result = ActionResult.Miss;
		}
		if (state.result == ActionResult.None && !this.inProximity)
		{
			GlobalSingleton<PPSoundManager>.current.PlaySound(this._applySound);
		}
	}

	public override Fix64 GetAverageDamage(CreatureStack enemy)
	{
		Fix64 factor;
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
