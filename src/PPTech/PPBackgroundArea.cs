using UnityEngine;

// A background showing the part `uvArea` (in texture coordinates) of its texture, or of the
// material set, over its size.
public class PPBackgroundArea : PPBackground
{
	public Rect uvArea = new Rect(0f, 0f, 1f, 1f);

	public PPInstanceMaterial material { get; private set; }

	public void SetMaterial(PPInstanceMaterial material)
	{
		this.material = material;
	}
}
