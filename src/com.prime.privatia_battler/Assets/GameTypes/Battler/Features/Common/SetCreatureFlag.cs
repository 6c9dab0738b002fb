/*
 * On initialize, adds one to the creature's custom attribute named by flag, so several scripts
 * that use the same flag add up.
 */
using LitJson;

public class SetCreatureFlag : CreatureScript
{
    public string flag;

    public string conditionFlag;
    public bool flagNotSet = false;

    public override void OnInitialize()
    {
        creature.attributes.custom[flag] = (LitJson.JValue)(((LitJson.JValue)creature.attributes.custom).Int(flag) + 1);
    }
}
