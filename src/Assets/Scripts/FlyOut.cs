using UnityEngine;

// A number or word flying up off a field tile and fading out, then gone.
public class FlyOut : MonoBehaviour
{
	public PPOpacityController opacityController;
	public float speed = 60f;
	public float distance = 60f;

	public float travelled { get; private set; }

	void Update()
	{
		// Opacity falls linearly with the distance covered: 30 of 60 gives 0.5. The object is
		// destroyed once the full distance is reached.
		float step = speed * Time.deltaTime;
		travelled += step;
		transform.position += new Vector3(0f, step, 0f);
		if (opacityController)
			opacityController.opacity = Mathf.Clamp01(1f - travelled / distance);
		if (travelled >= distance)
			Destroy(gameObject);
	}
}
