/*
 * Holds a creature's base stats, its damage and defense multipliers, and a JSON bag of custom
 * flags keyed by the constants below. The multipliers and the custom bag are not serialized, so
 * they start at One and empty after loading. Assign copies every value from another instance.
 */
using System;
using FixMath.NET;
using LitJson;
using RalteNex;
using UnityEngine;

[Serializable]
public sealed class CreatureAttributes
{
	/// <summary>
	/// These names are keys into custom; effectiveSpeed reads CantMove and SkipTurn from it.
	/// </summary>
	public const string SkipTurn = "skipTurn";
	public const string CantMove = "cantMove";
	public const string NoEnemyRetaliation = "noEnemyRetaliation";
	public const string AlwaysRetaliate = "alwaysRetaliate";
	public const string Silence = "silence";
	public const string Berserk = "berserk";
	public const string CantRetaliate = "cantRetaliate";
	public const string NoFear = "noFear";
	public const string CantHeal = "cantHeal";
	public const string Soaring = "soaring";

	public int maxHitPoints;
	public int initiative;
	public int speed;
	public int physicalDefense;
	public int magicalDefense;

	[NonSerialized]
	public Fix64 damageFactor = Fix64.One;
	[NonSerialized]
	public Fix64 physicalDefenseFactor = Fix64.One;
	[NonSerialized]
	public Fix64 magicalDefenseFactor = Fix64.One;

	[NonSerialized]
	public readonly JObject custom = new JObject ();

	public int effectiveSpeed {
		get {
			// Example: speed 0 gives 1 and speed 5 gives 5, but either flag set true gives 0.
			return (custom.Bool (CantMove) || custom.Bool (SkipTurn)) ? 0 : Mathf.Max (1, speed);
		}
	}

	public void Assign (CreatureAttributes source)
	{
		maxHitPoints = source.maxHitPoints;
		speed = source.speed;
		initiative = source.initiative;
		physicalDefense = source.physicalDefense;
		magicalDefense = source.magicalDefense;
		damageFactor = source.damageFactor;
		physicalDefenseFactor = source.physicalDefenseFactor;
		magicalDefenseFactor = source.magicalDefenseFactor;
		// Clearing first keeps keys that are absent from the source from staying behind.
		custom.Clear ();
		foreach (var e in source.custom) {
			custom [e.Key] = e.Value;
		}
	}
}
