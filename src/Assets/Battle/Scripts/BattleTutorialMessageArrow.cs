/*
 * A corner bubble with an arrow. When the bubble flips down or right, the arrow's scale and its
 * pulse origin and offset are mirrored on that axis, and the pulse is refreshed so the arrow flips
 * with the corner.
 */
using UnityEngine;
using PPTech;
using PPTech.Gui;

public class BattleTutorialMessageArrow : BattleTutorialMessageCorner
{
	[SerializeField]
	protected PPSprite arrow;
	[SerializeField]
	protected PositionPulse arrowPulse;

	/// <summary>
	/// Any opacity above zero counts as enabled.
	/// </summary>
	public bool arrowEnabled {
		get { return arrow.opacity > 0; }
		set { arrow.opacity = value ? 1f : 0f; }
	}

	public override bool down {
		get { return base.down; }
		set {
			// Each flip toggles the mirroring, so an unchanged value must not mirror again.
			if (base.down == value)
				return;
			var s = arrow.scale;
			s.y = -s.y;
			arrow.scale = s;
			var p = arrowPulse.origin;
			p.y = -p.y;
			arrowPulse.origin = p;
			p = arrowPulse.offset;
			p.y = -p.y;
			arrowPulse.offset = p;
			arrowPulse.Refresh();
			base.down = value;
		}
	}

	public override bool right {
		get { return base.right; }
		set {
			if (base.right == value)
				return;
			var s = arrow.scale;
			s.x = -s.x;
			arrow.scale = s;
			var p = arrowPulse.origin;
			p.x = -p.x;
			arrowPulse.origin = p;
			p = arrowPulse.offset;
			p.x = -p.x;
			arrowPulse.offset = p;
			arrowPulse.Refresh();
			base.right = value;
		}
	}
}
