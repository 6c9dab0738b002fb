namespace BravelandOnline
{
	// A creature's card with its battle attributes.
	public class UnitInfoFullPopup : UnitInfoShortPopup
	{
		public PPTextMesh hitPointsLabel;
		public PPTextMesh initiativeLabel;
		public PPTextMesh speedLabel;
		public PPTextMesh physicalDefenseLabel;
		public PPTextMesh magicalDefenseLabel;

		protected override void OnConfigure()
		{
			base.OnConfigure();
			CreatureAttributes attributes = creature.creature.attributes;
			hitPointsLabel.text = attributes.maxHitPoints.ToString();
			initiativeLabel.text = attributes.initiative.ToString();
			speedLabel.text = attributes.speed.ToString();
			physicalDefenseLabel.text = attributes.physicalDefense.ToString();
			magicalDefenseLabel.text = attributes.magicalDefense.ToString();
		}
	}
}
