/*
 * Draws one task slot. Configure stores the task and its number, hides every overlay and computes
 * the diamond price for filling the slot. It then shows only the parts for the slot's state: the
 * price when empty, the claim when completed, the free change when available, or else the
 * 15-diamond change. TaskPopup reads progress, numTask and taskDiamondCost back from the slot when
 * its apply button is tapped.
 */
using BravelandOnline.Core;
using PPTech;
using UnityEngine;
using RalteNex;

public class TaskPopupSlot : MonoBehaviour
{
    public PPOpacityController opacityController;
    public PPOpacityController iconStarsOpacity;
    public PPOpacityController panelOpacity;
    public PPOpacityController getOpacity;
    public PPOpacityController changeOpacity;
    public PPOpacityController costOpacity;
    public PPOpacityController payChangeOpacity;
    public PPOpacityController payTaskOpacity;
    public PPOpacityController[] starsOpacity;
    public PPSprite costIcon;
    public PPSprite completeIcon;
    public PPSprite completeOverlay;
    public PPTextMesh costValue;
    public PPTextMesh description;
    public PPTextMesh costUpdateLabel;
    public PPTextMesh costGetLabel;
    public PPButtonBase applyButton;

    /// <summary>
    /// Null when the slot holds no task.
    /// </summary>
    public TasksProgress progress { get; private set; }
    public int numTask { get; private set; }
    public int taskDiamondCost { get; private set; }

    public void Configure(TasksProgress progress, int numTask)
    {
        var player = Player.current;
        this.progress = progress;
        this.numTask = numTask;
        getOpacity.opacity = 0f;
        changeOpacity.opacity = 0f;
        costOpacity.opacity = 0f;
        completeIcon.opacity = 0f;
        iconStarsOpacity.opacity = 0f;
        panelOpacity.opacity = 0f;
        payChangeOpacity.opacity = 0f;
        payTaskOpacity.opacity = 0f;
        completeOverlay.Play("icon_glass");
        // The price is the seconds left divided by 60 times taskDiamondCostTimeFactor, rounded up.
        // With factor 2, 600 seconds gives 5 and 601 gives 6.
        taskDiamondCost = Mathf.CeilToInt(Player.current.tasks.GetSecondsToTask(this.numTask) / (60f * Player.current.cache.vars.taskDiamondCostTimeFactor));

        if (starsOpacity != null)
            for (int i = 0; i < starsOpacity.Length; ++i)
                starsOpacity[i].opacity = 0f;

        if (this.progress == null)
        {
            payTaskOpacity.opacity = 1f;
            costGetLabel.text = taskDiamondCost.ToString();
            return;
        }

        // Lights only the star at index level - 1; level 0 or a level beyond the array lights
        // none.
        if (starsOpacity != null && this.progress.level - 1 >= 0 && this.progress.level - 1 < starsOpacity.Length)
            starsOpacity[this.progress.level - 1].opacity = 1f;

        iconStarsOpacity.opacity = 1f;
        panelOpacity.opacity = 1f;
        costOpacity.opacity = 1f;

        if (this.progress.isCompleted)
        {
            getOpacity.opacity = 1f;
            completeIcon.opacity = 1f;
            completeOverlay.Play("icon_glass_green");
        }
        else if (player.tasks.isAvailableUpdate)
        {
            changeOpacity.opacity = 1f;
        }
        else
        {
            payChangeOpacity.opacity = 1f;
            // Matches the fixed 15 diamonds TaskPopup charges for a paid change.
            costUpdateLabel.text = 15.ToString();
        }

        costIcon.Play(this.progress.GetIconReward());
        this.progress.SetValueReward(costValue);
        // Wraps the description with a width argument of 54.
        description.text = PPText.WrapRich(this.progress.GetDescription(), 54);
    }
}
