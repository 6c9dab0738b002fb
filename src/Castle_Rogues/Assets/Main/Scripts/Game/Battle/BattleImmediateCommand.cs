/*
 * Carries an immediate command, a type and an amount, which currently has a factory only for
 * BuyMana. It records the outcome when Complete is called and round-trips through JSON.
 */
using BravelandOnline.Core;
using LitJson;

/// <summary>
/// A command the player gives while deciding, carried out at once by the battle scene
/// </summary>
public class BattleImmediateCommand : ICompletable
{
	public BattleImmediateCommandType type;
	public int amount;

	public bool IsCompleted { get; private set; }
	public bool IsSuccess { get; private set; }

	public static BattleImmediateCommand BuyMana(int amount)
	{
		return new BattleImmediateCommand { type = BattleImmediateCommandType.BuyMana, amount = amount };
	}

	/// <summary>
	/// Each call overwrites the outcome, so the last call decides IsSuccess.
	/// </summary>
	public void Complete(bool success)
	{
		IsCompleted = true;
		IsSuccess = success;
	}

	public void WriteJson(JObject obj)
	{
		// The type is stored by name and parsed back by Enum.Parse, which throws on an unknown
		// name.
		obj["type"] = type.ToString();
		obj["amount"] = amount;
	}

	public static BattleImmediateCommand ReadJson(JValue obj)
	{
		return new BattleImmediateCommand
		{
			type = (BattleImmediateCommandType)System.Enum.Parse(typeof(BattleImmediateCommandType), obj.String("type")),
			amount = obj.Int("amount"),
		};
	}
}
