using UnityEngine;

// A hint shown over what the finger holds (a hero attribute) until it is closed.
public class Tooltip : MonoBehaviour
{
	public PPTextMesh label;

	public string text
	{
		get { return label.text; }
		set { label.text = value; }
	}

	public void Close()
	{
		Destroy(gameObject);
	}
}
