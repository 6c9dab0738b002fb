/*
 * Describes a spawning action. The template placeholder becomes the spawned creature's title,
 * optionally preceded by the number spawned, with the title declined for that number. Leadership
 * details are then appended or substituted. Count estimates the spawn size from the stack or,
 * without a stack, from a caster creature looked up by the action's class name.
 */
using System;
using UnityEngine;
using RalteNex;


public class CreatureActionDescriptionActionTargetedSpawn : CreatureActionDescription 
{
	public string template;
	public string leadership;
	public ActionTargetedSpawn action;
	public bool extraSuffixFlag;
	public bool appendSuffix = true;
    
	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack)
	{
		if (!string.IsNullOrEmpty(template) && action != null)
		{

			// PPText.Decline picks among a singular and two plural forms by count; both plural
			// forms here use the same Suffix message.
			if(appendSuffix)
			{
				int count = this.Count(stack);
				string title = action.creature.metadata.title;
				description = description.Replace(template, string.Format("{0} {1}", 
				                                                          count, 
				                                                          PPText.Decline(count, 
				               title + Localization.GetMessage("CreatureActionDescriptionActionTargetedSpawn.SuffixSingular"),
				               title + Localization.GetMessage("CreatureActionDescriptionActionTargetedSpawn.Suffix"),
				               title + Localization.GetMessage("CreatureActionDescriptionActionTargetedSpawn.Suffix"))));
			} 
			else if(extraSuffixFlag && !string.IsNullOrEmpty(Localization.GetMessage("CreatureActionDescriptionActionTargetedSpawn.ExtraSuffix")))
			{
				string extraSuffix = Localization.GetMessage("CreatureActionDescriptionActionTargetedSpawn.ExtraSuffix");
				string newTitle = action.creature.metadata.title;
				// Swaps the title's last characters, as many as the extra suffix has, for that
				// suffix; e.g. a six-letter title and a two-letter suffix keep the first four
				// letters. Replace acts on every occurrence of those trailing characters in the
				// title.
				string trimTitle = newTitle.Substring(newTitle.Length - extraSuffix.Length);
				newTitle = newTitle.Replace(trimTitle, extraSuffix);
				description = description.Replace(template, newTitle);
			}
			else
			{
				string newTitle = action.creature.metadata.title;
				description = description.Replace(template, newTitle);
			}

			if(action.spawnLeadershipPercent > 0)
			{
				// Appends the leadership percentage through the localized format string rather
				// than replacing a placeholder.
				description += string.Format(Localization.GetMessage("Actions.LeadershipPercent"), action.spawnLeadershipPercent);
			}

			if(action.spawnLeadership > 0 && !string.IsNullOrEmpty(leadership))
			{
				// The leadership value scales with the stack's creature count, e.g. 5 creatures
				// with spawnLeadership 20 show 100.
				int count = stack != null ? stack.count : 1;

				description = description.Replace(leadership, (count * action.spawnLeadership).ToString());
			}
		}
		return description;
	}
	
	private int Count(CreatureStack stack)
	{
		int count = 0;
		// Without a stack, the start and current counts both default to one.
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
		
		// Rules are tried in order: a percentage of the start count, then a share of the caster
		// stack's total leadership divided by the spawned creature's leadership, then flat
		// leadership divided by it, then a flat count; integer division truncates, and a zero
		// result falls through. E.g. leadership 10, 8 creatures, 50 percent and spawned leadership
		// 20 give 10*8*50/(20*100) = 2.
		if(action.spawnCountPercent > 0)
			count = startCount * action.spawnCountPercent / 100;
		else if(action.spawnLeadershipPercent > 0)
			count = stackLeadership * stackCount * action.spawnLeadershipPercent / (action.creature.metadata.leadership * 100);
		
		if(count <= 0 && action.spawnLeadership > 0)
			count = action.spawnLeadership / action.creature.metadata.leadership;
		
		if(count <= 0 && action.spawnCount > 0)
			count = action.spawnCount;

		// The result is never below spawnMinCount.
		return Mathf.Max(action.spawnMinCount, count);
	}
}
