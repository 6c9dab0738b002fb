/*
 * Base for field objects that a creature triggers. By default it blocks every creature except
 * fliers and teleporters. Once a BattleScene exists, it attaches a help button if helpId is set.
 * Tapping that button opens an InfoPopup with a localized title and description, plus an icon or a
 * creature image. SetHelpEnabled shows or hides the button and rescales it to match the cameras.
 * Activate does nothing here and is overridden by subclasses.
 */
using System.Collections;
using UnityEngine;
using RalteNex;

public class Activatable : Placeable
{
	public string helpId;

	public PPSpriteBundle iconSpriteBundle;

	[PPSpriteProperty("@iconSpriteBundle")]
	public string iconSprite;

	[CreatureSwfSelect]
	public string creatureSwf;

	public string assetName;

	public InfoPopup popupPrototype;


	public PPButtonBase helpButton { get; private set; }


	/// <summary>
	/// The help button is made once, and only when a helpId is configured.
	/// </summary>
	private void Start()
	{
		if (!string.IsNullOrEmpty(helpId) && !helpButton)
		{
			StartCoroutine(CreateHelpButton());
		}
	}

	private IEnumerator CreateHelpButton()
	{
		// Polls every frame, because the help prototype comes from the BattleScene.
		while (!SingletonBehaviour<BattleScene>.current)
		{
			yield return null;
		}

		var helpGo = Instantiate(SingletonBehaviour<BattleScene>.current.help);
		helpGo.transform.AttachTo(transform, new Vector3(0.0f, 10.0f, 0.0f));

		helpButton = helpGo.GetComponent<PPButtonBase>();
		helpButton.Tap = (b) =>
			{
				// Localization keys are built from helpId, for example "Placeables.X.Title" and
				// "Placeables.X.Description".
				var description = RalteNex.Localization.GetMessage("Placeables." + helpId + ".Title");
				var details = RalteNex.Localization.GetMessage("Placeables." + helpId + ".Description");

				var info = (InfoPopup)Popup.Spawn(popupPrototype);
				info.title = description;
				info.description = details;
				// An icon bundle takes priority over creatureSwf; with neither, the popup shows
				// text only.
				if (iconSpriteBundle)
				{
					info.iconSpriteBundle = iconSpriteBundle;
					info.iconSprite = iconSprite;
					info.image.offset = new Vector2(0.0f, -13.0f);
				}
				else if (!string.IsNullOrEmpty(creatureSwf))
				{
					info.creatureSwf = creatureSwf;
					info.assetName = assetName;
				}
				info.gameObject.SetActive(true);
			};
	}


	public override bool isPassable
	{
		get { return false; }
	}

	public virtual bool markAsTarget
	{
		get { return true; }
	}

	public override bool stopMovement(CreatureStack stack)
	{
        //Если существо может летать или проходит сквозь объекты, то не нужно препятствовать
        if (stack.creature.moveType == MoveType.Fly || stack.creature.moveType == MoveType.Teleport)
        {
            return false;
        }

        return true;
	}


	/// <summary>
	/// Returns null rather than an enumerator.
	/// </summary>
	public virtual IEnumerator Activate(AnimationSequence animationSequence, CreatureStack activator)
	{
		return null;
	}

    public void SetHelpEnabled(bool enabled)
    {
        if (!helpButton)
        {
            return;
        }

        if (enabled)
        {
            // recalculate scale for popup
            var target = SingletonBehaviour<BattleScene>.current;

            // The button is scaled by the ratio of world to UI camera size: sizes 10 and 5 give
            // 2.0, and equal sizes give 1.
            var xScale = Mathf.Approximately(target.uiCamera.orthographicSize, target.worldCamera.orthographicSize) ?
                1.0f : target.worldCamera.orthographicSize / target.uiCamera.orthographicSize;

            var t = helpButton.transform;
            t.localScale = new Vector3(xScale, xScale, 1.0f);
        }

        helpButton.gameObject.GetComponent<PPSprite>().opacity = enabled ? 1.0f : 0.0f;
        helpButton.IsEnabled = enabled;
        helpButton.GetComponent<PPOpacityController>().opacity = enabled ? 1.0f : 0.0f;

        // Negates the x scale under a mirrored parent so the button does not appear reversed. The
        // current value is negated, so each call under such a parent flips it again.
        if (helpButton.transform.parent.localScale.x < 0.0f)
        {
            helpButton.transform.localScale = new Vector3(-helpButton.transform.localScale.x, helpButton.transform.localScale.y, helpButton.transform.localScale.z);
        }
    }
}
