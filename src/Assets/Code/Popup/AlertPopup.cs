/*
 * Shows a one-message alert. A static Create loads the AlertPopup prefab from Resources and sets
 * message. OnConfigure then wraps that text to wrapLength and writes it to the label, so message
 * must be set before configuration runs. OnOpen makes the OK button close the popup unless
 * customButtonAction is set, and closing calls onClose before the base close logic.
 */
using System;
using UnityEngine;

using RalteNex;

public class AlertPopup : Popup
{
	public Action<AlertPopup> onClose { get; set; }
	[SerializeField]
	public PPButtonBase okButton;
	[SerializeField]
	private TextMesh _messageLabel;
	public PPSprite back;
	[NonSerialized]
	public string message;
	public bool customButtonAction;
	[NonSerialized]
	public int wrapLength = 35;

	/// <summary>
	/// Instantiates the prefab at depth z directly instead of going through Popup.Spawn as the
	/// other overload does.
	/// </summary>
	public static AlertPopup Create(float z, string message)
	{
		var res = (AlertPopup) Instantiate(Resources.Load("Prefabs/AlertPopup", typeof (AlertPopup)),
		                                   new Vector3(0, 0, z), Quaternion.identity);
		res.message = message;
		return res;
	}

	public static AlertPopup Create(string message)
	{
		var res = (AlertPopup) Popup.Spawn(Resources.Load<AlertPopup>("Prefabs/AlertPopup"));
		res.message = message;
		return res;
	}

	protected override void OnConfigure()
	{
		// Nothing is written without a label. A PPTextMesh on the label's object is preferred, and
		// the plain TextMesh is the fallback.
		if (_messageLabel)
		{
			string text = PPText.WrapRich(message, wrapLength);
			var txtMesh = _messageLabel.GetComponent<PPTextMesh>();

			if (txtMesh)
			{
				txtMesh.text = text;
			}
			else
			{
				_messageLabel.text = text;
			}
		}
	}

	protected override void OnOpen ()
	{
		if (!customButtonAction)
		{
			okButton.Tap = CloseHandler;
		}
	}

	protected override void OnClose ()
	{
		if (onClose != null)
		{
			onClose(this);
		}

		base.OnClose ();
	}

	public void UpdateScale(Vector2 scale)
	{
		back.scale = scale;
	}

    public void UpdateOffsetOkButton(Vector3 offset)
    {
        okButton.transform.localPosition += offset;
    }
}
