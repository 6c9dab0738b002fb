using UnityEngine;

/*
 * Component for stretching PPBackground to the screen size (or more)
 */
public class StretchBackground : MonoBehaviour
{
	public PPBackground background;

	/*
	 * Stretch background horizontally
	 */
	public bool stretchHorizontally = true;
	/*
	 * Stretch background vertically
	 */
	public bool stretchVertically = true;
	/*
	 * Called on startup. Stretches background depending on you parameters
	 */
	void Start()
	{
		if(!background || (!stretchHorizontally && !stretchVertically))
		{
			return;
		}

		// Screen size plus a 4-pixel margin on each stretched axis. An axis that is not stretched
		// keeps the background's current size.
		var backgroundSize = new Vector2(
			stretchHorizontally ? ((float)Screen.width) + 2*2 : background.size.x,
			stretchVertically ? ((float)Screen.height) + 2*2 : background.size.y
		);
		var layer = this.gameObject.layer;
		// Only the first camera whose culling mask includes this layer counts. Its orthographic
		// view plus the same margin is used when larger; for example, size 5 and aspect 1.5 give
		// 2*5*1.5+4 = 19 wide.
		foreach(Camera camara in Camera.allCameras)
		{
			if ((camara.cullingMask & (1 << layer)) != 0)
			{
				if(stretchHorizontally)
				{
					backgroundSize.x = Mathf.Max(backgroundSize.x, camara.orthographicSize * 2 * camara.aspect + 2*2);
				}
				if(stretchVertically)
				{
					backgroundSize.y = Mathf.Max(backgroundSize.y, camara.orthographicSize * 2 + 2*2);
				}
				break;
			}
		}

		background.backgroundSize = backgroundSize;
	}
}
