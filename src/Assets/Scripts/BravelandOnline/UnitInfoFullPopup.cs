using System;
using UnityEngine;

// The card of a creature with its battle attributes: hit points, speed, initiative and defences.
public class UnitInfoFullPopup : UnitInfoShortPopup
{
	[SerializeField] protected PPTextMesh _attributes;

	[NonSerialized] public Action<PPButtonBase> onClose;

	protected override void OnConfigure()
	{
		base.OnConfigure();
		var attributes = creature.creature ? creature.creature.attributes : null;
		if (attributes != null)
			_attributes.text = string.Format("{0}\n{1}\n{2}\n{3}/{4}", attributes.maxHitPoints, attributes.speed,
				attributes.initiative, attributes.physicalDefense, attributes.magicalDefense);
	}

	protected override void OnClose()
	{
		var handler = onClose;
		onClose = null;
		if (handler != null)
			handler(_okButton);
	}
}
