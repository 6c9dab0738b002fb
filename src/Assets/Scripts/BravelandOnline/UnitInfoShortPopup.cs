using System;

namespace BravelandOnline
{
	// A creature's card: portrait, stars, name, leadership and description.
	public class UnitInfoShortPopup : Popup
	{
		public PPButtonBase closeButton;
		public PPSprite portraitSprite;
		public PPSprite starSprite;
		public PPTextMesh titleLabel;
		public PPTextMesh leadershipLabel;
		public PPTextMesh descriptionLabel;

		public Action<UnitInfoShortPopup> onClose;

		public CreatureMetadata creature { get; set; }

		protected override void OnConfigure()
		{
			closeButton.Tap = CloseHandler;
			portraitSprite.ChangeBundle(creature.iconSpriteBundle);
			portraitSprite.Play(creature.iconSprite);
			starSprite.Play(starSprite.startSprite + "_" + creature.level);
			titleLabel.text = creature.title;
			leadershipLabel.text = creature.leadership.ToString();
			descriptionLabel.text = creature.description;
		}

		protected override void OnClose()
		{
			if (onClose != null)
				onClose(this);
		}
	}
}
