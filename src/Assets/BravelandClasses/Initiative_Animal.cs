/*
 * Adds initiative equal to the number of living allied stacks, excluding the owner, whose class
 * name appears in the "animals" creature group, capped at maxInitiativeBonus. Affect rescans
 * battle.totalCreatures on every attribute computation. OnDamageTaken marks attributes dirty so
 * that a recomputation follows each hit.
 */
using FixMath.NET;
using BravelandOnline;
using System.Collections.Generic;
using UnityEngine;

public class InitiativeFeatureAnimal : CreatureFeature
{
	
	public int maxInitiativeBonus = 3;
	
	public int initiative { get { return 2; } private set { } }
	
	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect (this);
	}
	
	public override void OnNewTurn ()
	{
	}
	
	class Effect : CreatureFeatureEffect<InitiativeFeatureAnimal>
	{
		public Effect(InitiativeFeatureAnimal data) : base(data)
		{
			
		}
		
		public override CreatureStackEffectType type
		{
			get
			{
				return CreatureStackEffectType.MechanicsHighlighted;
			}
		}
		
		public override void Affect (CreatureAttributes attributes)
		{
			base.Affect (attributes);
				
			List<string> list_animals = BravelandOnline.Core.Tables.CreatureGroups["animals"];
			BattleScene battle = BattleScene.current;
			int friendly_animals_in_battle = 0;
			foreach(var creature in battle.totalCreatures) 
			{
				// Uses the owner's player to test alliance, so stacks of any allied player count,
				// not only the owner's own.
				if (creature != target && !creature.isDead && battle.IsAlly(null, target.player, creature))
				{
					for(int i=0;i<list_animals.Count;i++)
					{
						string a_creature = (string)list_animals[i];
					
						if (creature.creature.metadata.className == a_creature)
						{							
							// Logs each matched ally's name on every recomputation.
							Debug.Log(creature.name);
							friendly_animals_in_battle++;
							// Stops at the first match so each ally counts once, even if its class
							// appears twice in the group.
							break;
						}
					}
				}
			}
			// Example with maxInitiativeBonus 3: two animal allies give +2, five give +3, and none
			// gives nothing.
			if (friendly_animals_in_battle > 0 && friendly_animals_in_battle <= data.maxInitiativeBonus) 
			{
			attributes.initiative += friendly_animals_in_battle;
			}
			else if (friendly_animals_in_battle > data.maxInitiativeBonus)
			{
				attributes.initiative += data.maxInitiativeBonus;
			}
			
		}	
	
		
		public override void OnDamageTaken (CreatureStack source, ActionBase action, int value, bool critical, AnimationSequence animationSequence)
		{
			target.SetAttributesDirty ();
		}
		
	}
}
