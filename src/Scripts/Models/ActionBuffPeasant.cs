/// <summary>
/// Counts the buff as consuming the turn when the base rule says so, or when the owner has at most
/// one action point left.
/// </summary>
public class ActionBuffPeasant : ActionBuff
{
	protected override bool CheckConsumeTurn()
	{
		bool res = base.CheckConsumeTurn();

		if (!res)
		{
			return owner.GetActionPoints() <= 1;
		}

		return res;
	}
}
