// What the unit info shows of an effect.
public class CreatureStackEffectDescription
{
    public PPSpriteBundle iconBundle;
    public string iconSprite;
    public float iconScale;
    public string title;
    public string text;
}
