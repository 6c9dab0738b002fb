/*
 * A battle start panel variant that shows a count on two labels in the negative colour. Those
 * labels and the extra sprites are visible only when the panel is configured as the enemy side.
 */
using System.Collections.Generic;

namespace BravelandOnline
{
	public class DungeonSurvivalBattleStartPanel : BattleStartPanel
	{
		#region DungeonSurvival property
		
		/// <summary>
		/// Must be set before Configure, which writes it to both labels.
		/// </summary>
		public int count { get; set;}
		
		public List<PPSprite> sprite = null;
		
		public PPTextMesh countLeft = null;
		
		public PPTextMesh countRight = null;
		
		#endregion
		
		#region BattleStartPanel method
		
		public override void Configure(BattleStartUnit unitPrototype, bool clickable, bool isEnemy)
		{
			base.Configure(unitPrototype, clickable, isEnemy);
			
			countLeft.text = count.ToString();
			countRight.text = count.ToString();
			
			countLeft.color = CommonUI.current.negativeColor;
			countRight.color = CommonUI.current.negativeColor;

			float opacity = isEnemy ? 1f : 0f;
			
			for(int i = 0; i < sprite.Count; i++)
				sprite[i].opacity = opacity;
			
			countLeft.opacity = opacity; 
			countRight.opacity = opacity; 
		}
		
		#endregion

	}
}
