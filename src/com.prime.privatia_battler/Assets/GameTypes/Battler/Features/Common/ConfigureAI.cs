/*
 * Gives each stack a random AI delay for specials, drawn from the scene's battle random between
 * minSpecialDelay and maxSpecialDelay plus one.
 */
using RalteNex;
public class ConfigureAI : CreatureScript
{
    public int minSpecialDelay;
    public int maxSpecialDelay = 1;

    public override void Configure(CreatureStack stack)
    {
        stack.specialsAIDelay = SingletonBehaviour<BattleScene>.current.random.Range(this.minSpecialDelay, this.maxSpecialDelay + 1);
    }
}
