/// <summary>
/// Chest that ground units cannot walk through but that is passable and can be passed through. It
/// checks no achievements.
/// </summary>
public class Loot : Chest
{
	public override bool stopMovement(CreatureStack stack)
	{
		//Если существо может летать или проходит сквозь объекты, то не нужно препятствовать
		if (stack.creature.moveType == MoveType.Fly || stack.creature.moveType == MoveType.Teleport)
		{
			return false;
		}

		return true;
	}

	protected override bool canBePassedThrough
	{
		get { return true; }
	}

	public override bool isPassable
	{
		get { return true; }
	}

    protected override void CheckAchievements()
    {
    }
}
