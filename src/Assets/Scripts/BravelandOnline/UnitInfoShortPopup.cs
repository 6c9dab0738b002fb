/*
 * Fills a creature's card from the CreatureMetadata placed in creature before configuring: its
 * title, a "level / leadership" line and its description. The OK button closes the popup.
 */
using System;
using UnityEngine;

// A creature's card: its icon, name, level and leadership, and what it is.
public class UnitInfoShortPopup : Popup
{
	[SerializeField] protected PPButtonBase _okButton;
	[SerializeField] protected PPSprite _icon;
	[SerializeField] protected PPTextMesh _title;
	[SerializeField] protected PPTextMesh _stats;
	[SerializeField] protected PPTextMesh _description;

	[NonSerialized] public CreatureMetadata creature;

	protected override void OnConfigure()
	{
		_title.text = creature.title;
		_stats.text = string.Format("{0} / {1}", creature.level, creature.leadership);
		_description.text = creature.description;
		// Without a sprite bundle, the icon is left as it was.
		if (creature.iconSpriteBundle)
		{
			_icon.ChangeBundle(creature.iconSpriteBundle);
			_icon.Play(creature.iconSprite);
		}
		_okButton.Tap = CloseHandler;
	}
}
