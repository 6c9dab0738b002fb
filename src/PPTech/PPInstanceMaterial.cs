using UnityEngine;

// A material made for one user (a photo's texture, say), destroyed on Release.
public class PPInstanceMaterial
{
	public Material material { get; private set; }

	public PPInstanceMaterial(Material material)
	{
		this.material = material;
	}

	public void Release()
	{
		if (material)
			Object.Destroy(material);
		material = null;
	}
}
