using UnityEngine;

// Moves its object round an ellipse about the place it starts from (stun stars circling a head): on a popup
// about its place under its parent, which may move, else about a point of the world.
public class MoveElliptic : MonoBehaviour
{
	public Vector2 radius = new Vector2(30f, 8f);
	public float period = 1f;
	public float phase;
	public bool onPopup;

	Vector3 _center;
	float _time;

	void Start()
	{
		_center = onPopup ? transform.localPosition : transform.position;
	}

	void Update()
	{
		_time += Time.deltaTime;
		float angle = 2f * Mathf.PI * (_time / period + phase);
		Vector3 p = _center + new Vector3((float)System.Math.Cos(angle) * radius.x, Mathf.Sin(angle) * radius.y);
		if (onPopup)
			transform.localPosition = p;
		else
			transform.position = p;
	}
}
