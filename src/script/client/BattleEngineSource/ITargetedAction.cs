/// <summary>
/// Implemented by actions that expose their targeting description through GetTargeting.
/// </summary>
public interface ITargetedAction
{
	ActionTargetingBase GetTargeting();
}
