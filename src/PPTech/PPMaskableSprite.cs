// A sprite drawn through a mask (portraits in round frames).
public class PPMaskableSprite : PPSprite
{
	public void SetSprite(string name)
	{
		Play(name);
	}
}
