// A plain button: its area is TouchArea, or the area of a sprite on its object.
public class PPButton : PPButtonBase
{
}
