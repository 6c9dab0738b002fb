/*
 * Abstract per-player progress for one task. Each subclass supplies its task, the completion test,
 * JSON save and load, the description text, and event subscription through Initialize and
 * Deactivate. The id, level and reward helpers here just forward to the task.
 */
using LitJson;
using RalteNex;
using UnityEngine;

public abstract class TasksProgress
{
    /// <summary>
    /// Hex color used for the current count in subclass descriptions.
    /// </summary>
    public const string ColorCurrentProgress = "#ffea00";

    public string id
    {
        get { return task.className; }
    }

    public int level
    {
        get { return task.level; }
    }

    public abstract TasksBase task { get; }
    public abstract bool isCompleted { get; }

    public void SetValueReward(PPTextMesh text)
    {
        text.text = task.reward.ToString();
    }

    public void GetReward()
    {
        task.GetReward();
    }

    public string GetIconReward()
    {
        return task.GetIconCost();
    }

    public TasksCostCurrency GetCurrency()
    {
        return task.rewardCurrency;
    }

    /// <summary>
    /// Any currency other than Gold gets the diamond wording.
    /// </summary>
    public string DescriptionReward()
    {
        return task.reward + " " + ((task.rewardCurrency == TasksCostCurrency.Gold) ? Localization.GetMessage("Common.GoldGenitiveCapitalized") : Localization.GetMessage("Common.DiamondGenitivePluralCap"));
    }

    public abstract void ReadJson(JObject obj);
    public abstract void WriteJson(JObject obj);

    public abstract string GetDescription();

    public abstract void Initialize(BravelandOnline.Core.Player p);
    public abstract void Deactivate(BravelandOnline.Core.Player p);
}
