/*
 * Describes a spawn action whose creature may be picked at random. The template placeholder
 * becomes the list of possible creature titles, each followed by the singular suffix, or the
 * single creature's title when the random list is empty. The leadership percentage is appended,
 * and a leadership placeholder gets the stack-scaled leadership value.
 */
using System;
using UnityEngine;
using RalteNex;
 
 
public class CreatureActionDescriptionActionTargetedSpawnDemonolog : CreatureActionDescription 
{
    public string template;
    public string leadership;
    public ActionTargetedSpawnDemonolog action;
    
    public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack)
    {
    
        if (!string.IsNullOrEmpty(template) && action != null)
        {
			if(action.creatureRandom.Length > 0)
			{
				string newTitle = action.creatureRandom[0].metadata.title + Localization.GetMessage("CreatureActionDescriptionActionTargetedSpawn.SuffixSingular");
				// Titles are joined with ", ", and the SuffixSingular message follows each title,
				// not only the last.
				for (int i = 1; i < action.creatureRandom.Length; ++i)
				{
					newTitle = newTitle + ", " + action.creatureRandom[i].metadata.title + Localization.GetMessage("CreatureActionDescriptionActionTargetedSpawn.SuffixSingular");
				}
				description = description.Replace(template, newTitle);
			} 
			else
			{
				string newTitle = action.creature.metadata.title;
				description = description.Replace(template, newTitle);
			}
            
			// Appended text, not a placeholder replacement; the format string takes the percentage
			// as its argument.
			if(action.spawnLeadershipPercent > 0)
			{
				description += string.Format(Localization.GetMessage("Actions.LeadershipPercent"), action.spawnLeadershipPercent);
			}
			
			if(action.spawnLeadership > 0 && !string.IsNullOrEmpty(leadership))
			{
				// E.g. 3 creatures with spawnLeadership 15 show 45; without a stack the flat value
				// is shown.
				int count = stack != null ? stack.count : 1;
				
				description = description.Replace(leadership, (count * action.spawnLeadership).ToString());
			}
        }
        return description;
    }
   
   private int Count(CreatureStack stack)
   {
	   int count = 0;
	   int startCount = stack != null ? stack.startCount : 1;
	   int stackCount = stack != null ? stack.count : 1;
	   
	   CreatureMetadata stackCreature = null;
	   
	   if(stack)
	   {
		   stackCreature = stack.creature.metadata;
	   }
	   else
	   {
		   if(action.className == "OrcShamanSummon")
			   stackCreature = CreatureMetadata.Find("OrcShaman");
		   else if(action.className == "SkeletonHardRaise")
			   stackCreature = CreatureMetadata.Find("SkeletonHard");
	   }
	   
	   int stackLeadership = stackCreature != null ? stackCreature.leadership : 1;
	   
	   if(action.spawnCountPercent > 0)
		   count = startCount * action.spawnCountPercent / 100;
	   else if(action.spawnLeadershipPercent > 0)
		   count = stackLeadership * stackCount * action.spawnLeadershipPercent / (action.creature.metadata.leadership * 100);
	   
	   if(count <= 0 && action.spawnLeadership > 0)
		   count = action.spawnLeadership / action.creature.metadata.leadership;
	   
	   if(count <= 0 && action.spawnCount > 0)
		   count = action.spawnCount;
      
	   return Mathf.Max(action.spawnMinCount, count);
   }
}
