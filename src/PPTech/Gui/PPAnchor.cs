using UnityEngine;

namespace PPTech.Gui
{
	// Keeps its object at a point of the view of the camera that shows it: `anchor` in view
	// coordinates ((0, 0) bottom left, (1, 1) top right), plus `offset` in world units.
	public class PPAnchor : MonoBehaviour
	{
		public Vector2 anchor = new Vector2(0.5f, 0.5f);
		public Vector2 offset;

		void LateUpdate()
		{
			var camera = PPGraphicsCore.FindCameraFor(gameObject);
			if (!camera)
				return;
			float h = camera.orthographicSize, w = h * camera.aspect;
			var c = camera.transform.position;
			var p = transform.position;
			transform.position = new Vector3(c.x + (2f * anchor.x - 1f) * w + offset.x, c.y + (2f * anchor.y - 1f) * h + offset.y, p.z);
		}
	}
}
