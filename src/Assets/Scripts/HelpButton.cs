/*
 * Runs the battle help mode. HelpButton swaps its four state sprites between a normal set and a
 * help-selected set. HelpState.Enable is a coroutine that turns off action-button input and
 * switches help on for each tile activatable, living creature and help icon. It then polls every
 * frame until one of them is clicked. A creature click opens that creature's full unit info, a
 * help icon click opens a popup built by ConfigureHelp, and an activatable's help button only ends
 * the loop. Enable then calls Disable, which undoes these changes.
 */
using System.Collections;
using System.Collections.Generic;
using PPTech;
using UnityEngine;
using RalteNex;

public class HelpButton : PPSpriteButton
{
    private static readonly string[] _normalSprites = new[] { "button_little85", "button_little85_tap", "button_little85_disabled", "button_little85_hover" };
    private static readonly string[] _selectedSprites = new[] { "button_little85_help", "button_little85_help_tap", "button_little85_disabled", "button_little85_help_hover" };

    private bool _isSelected;

    /// <summary>
    /// Setting the same value does nothing; a change stores the value and reapplies the matching
    /// sprite set.
    /// </summary>
    public bool isSelected { get { return _isSelected; } set { if (_isSelected == value) { return; } ConfigureState((_isSelected = value) ? _selectedSprites : _normalSprites); } }

    protected override void Awake()
    {
        base.Awake();
        ConfigureState(_normalSprites);
    }

    /// <summary>
    /// Each array holds normal, pressed, disabled and hover names in that order. When the button is
    /// not in its normal state, the visual is replayed at once from sprites[(int)state - 1], so the
    /// new set shows without waiting for a state change.
    /// </summary>
    private void ConfigureState(string[] sprites)
    {
        NormalState = sprites[0];
        PressedState = sprites[1];
        DisabledState = sprites[2];
        HoverState = sprites[3];

        if (state != PPButtonState.Normal)
        {
            visual.Play(sprites[(int)state - 1]);
        }
    }
}

public static class HelpState
{
    public static IEnumerator Enable(BattleScene scene)
    {
        scene.ui.helpButton.isSelected = true;

        var helpActivatables = new List<Activatable>();
        FindActive(scene, helpActivatables);

        for (var i = 0; i < scene.ui.specialButton.Length; i++)
        {
            scene.ui.specialButton[i].ShouldReceiveInput = false;
        }

        scene.ui.waitButton.ShouldReceiveInput = false;
        scene.ui.defenseButton.ShouldReceiveInput = false;
        scene.ui.rageButton.ShouldReceiveInput = false;

        if (helpActivatables.Count != 0)
        {
            for (var i = 0; i < helpActivatables.Count; i++)
            {
                if (helpActivatables[i])
                {
                    helpActivatables[i].SetHelpEnabled(true);
                }
            }
        }

        var finish = false;
        scene.HideIndication();
        scene.HideBars();

        for (var i = 0; i < scene.aliveCreatures.Count; i++)
        {
            scene.aliveCreatures[i].SetHelpEnabled(true);
        }

        for (var i = 0; i < scene.ui.helpIconButtons.Length; i++)
        {
            var button = scene.ui.helpIconButtons[i];
            // Help icon 3 stays hidden when the current player has no special button.
            if (button.Index == 3 && !scene.currentPlayer.hasSpecialButton)
            {
                continue;
            }
            button.GetComponent<PPOpacityController>().opacity = 1f;
            button.IsEnabled = true;
        }

        // The checks run in this order each frame. An activatable's help button only sets finish,
        // so a creature or icon click in the same frame is still handled before the loop exits.
        while (!finish)
        {
            yield return null;

            for (var i = 0; i < helpActivatables.Count; i++)
            {
                if (helpActivatables[i] && helpActivatables[i].helpButton && helpActivatables[i].helpButton.fireAction)
                {
                    finish = true;
                    break;
                }
            }

            var metadata = (CreatureMetadata) null;
            for (var i = 0; i < scene.aliveCreatures.Count; i++)
            {
                if (scene.aliveCreatures[i].CheckHelpClicked())
                {
                    metadata = scene.aliveCreatures[i].creature.metadata;
                    break;
                }
            }

            // Opening unit info or a popup leaves the loop at once through break.
            if (metadata != null)
            {
                scene.ShowUnitInfoFull(metadata);
                break;
            }

            var helpButton = (PPButtonBase)null;
            for (var i = 0; i < scene.ui.helpIconButtons.Length; i++)
            {
                if (scene.ui.helpIconButtons[i].fireAction)
                {
                    helpButton = scene.ui.helpIconButtons[i];
                    break;
                }
            }

            if (helpButton != null)
            {
                string title, text, sprite;
                PPSpriteBundle bundle;
                ConfigureHelp(scene, helpButton, out title, out text, out bundle, out sprite);
                scene.ShowInfo(title, text, bundle, sprite);
                break;
            }
        }

        // Reached after any of the three exits and restores the scene.
        Disable(scene);
    }

    public static void Disable(BattleScene scene)
    {
        scene.ShowIndication();
        scene.ShowBars();

        // Activatables are searched again instead of reused, so Disable works when called on its
        // own with only the scene.
        var helpActivatables = new List<Activatable>();
        FindActive(scene, helpActivatables);

        for (var i = 0; i < scene.aliveCreatures.Count; i++)
        {
            scene.aliveCreatures[i].SetHelpEnabled(false);
        }

        for (var i = 0; i < helpActivatables.Count; i++)
        {
            if (helpActivatables[i])
            {
                helpActivatables[i].SetHelpEnabled(false);
            }
        }

        for (var i = 0; i < scene.ui.helpIconButtons.Length; i++)
        {
            var button = scene.ui.helpIconButtons[i];
            // All icons are hidden here, including icon 3, which Enable may have skipped.
            button.GetComponent<PPOpacityController>().opacity = 0f;
            button.IsEnabled = false;
        }

        scene.ui.helpButton.isSelected = false;

        for (var i = 0; i < scene.ui.specialButton.Length; i++)
        {
            scene.ui.specialButton[i].ShouldReceiveInput = true;
        }

        scene.ui.waitButton.ShouldReceiveInput = true;
        scene.ui.defenseButton.ShouldReceiveInput = true;
        scene.ui.rageButton.ShouldReceiveInput = true;
        scene.ui.ResetExtra();
    }

    /// <summary>
    /// Scans every tile index of the field and collects the first Activatable of each tile that has
    /// one.
    /// </summary>
    private static void FindActive(BattleScene scene, List<Activatable> helpActivatables)
    {
        var field = scene.field;

        for (var i = 0; i < field.tilesWidth; i++)
        {
            for (var j = 0; j < field.tilesHeight; j++)
            {
                var tile = field.GetTileAtIndex(i, j);

                if (tile == null)
                {
                    continue;
                }

                var activatable = tile.GetActivatable();

                if (activatable)
                {
                    helpActivatables.Add(activatable);
                }
            }
        }
    }

    /// <summary>
    /// Maps a help icon index to localization keys and an icon. Indexes 0 and 7 describe special
    /// button slots 0 and 1, indexes 1 to 4 use fixed keys with the UI bundle, and 5 and 6 take
    /// their data from the rage button. Title and text are titleRoot plus .Title and .Text, so
    /// index 1 yields Popups.Wait.Title. Any other index returns null strings and leaves the bundle
    /// as the UI bundle.
    /// </summary>
    private static void ConfigureHelp(BattleScene scene, PPButtonBase button, out string title, out string text, out PPSpriteBundle bundle, out string sprite)
    {
        var titleRoot = (string)null;
        bundle = scene.uiSpriteBundle;

        if (button.Index == 0 || button.Index == 7)
        {
            var index = button.Index == 0 ? 0 : 1;

            var action = scene.ui.specialButton[index].action;
            if (action == null)
            {
                titleRoot = "Popups.NoAbility";
                bundle = scene.abilitiesSpriteBundle;
                sprite = "ability_none";
            }
            else if (action.isLocked)
            {
                titleRoot = "Popups.AbilityLocked";
                bundle = scene.abilitiesSpriteBundle;
                sprite = "ability_locked";
            }
            else
            {
                titleRoot = "Actions." + action.className;
                bundle = scene.ui.specialButton[index].action.iconSpriteBundle;
                sprite = scene.ui.specialButton[index].action.iconSprite;
            }
        }
        else if (button.Index == 1)
        {
            titleRoot = "Popups.Wait";
            sprite = "hourglass";
        }
        else if (button.Index == 2)
        {
            titleRoot = "Popups.Defense";
            sprite = "shield";
        }
        else if (button.Index == 3)
        {
            titleRoot = "Popups.Rage";
            sprite = "flash";
        }
        else if (button.Index == 4)
        {
            titleRoot = "Popups.Mana";
            sprite = "magic_button";
        }
        else if (button.Index >= 5 && button.Index <= 6)
        {
            scene.ui.rageButton.GetHelp(out titleRoot, out bundle, out sprite);
        }
        else
        {
            title = null;
            text = null;
            sprite = null;
            return;
        }

        text = Localization.GetMessage(titleRoot + ".Text");

        // An unlocked special action replaces the localized text with its own description.
        if (button.Index == 0 || button.Index == 7)
        {
            if (scene.ui.specialButton[button.Index == 0 ? 0 : 1].action && scene.ui.specialButton[button.Index == 0 ? 0 : 1].action.isLocked == false)
            {
                text = scene.ui.specialButton[button.Index == 0 ? 0 : 1].action.GetDescription(null, null);
            }
        }
        
        title = Localization.GetMessage(titleRoot + ".Title");
    }
}
