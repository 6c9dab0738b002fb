/*
 * A one-shot container a creature opens. It detaches from its tile, plays the opened sprite, sound
 * and target animation, and grants rewards. It shows a coin indicator for gold, then calls
 * CheckAchievements and ApplyEffects, which subclasses can override. After a pause it fades out
 * over 0.5 s and is destroyed once the animation sequence finishes. The open sound is requested in
 * Awake and released in OnDestroy.
 */
using FixMath.NET;
using LitJson;
using System.Collections;
using UnityEngine;
using Utility = RalteNex.Utilities;
using RalteNex;

public class Chest : Activatable
{
	public PPSprite sprite;
	public PPOpacityController opacityController;

	[PPSpriteProperty("@sprite")]
	public string openedAnimation;

	public AnimationBase targetAnimation;

	[PPSoundAlias]
	public string openSound;

	public float visualHeight;

	public BattleReward[] rewards;

	public ActionEffect[] effects;

	private PPSound _openSound;


	protected override bool canBePassedThrough
	{
		get { return false; }
	}

	public override IEnumerator Activate(AnimationSequence animationSequence, CreatureStack activator)
	{
		// The tile is captured before detaching so the coin indicator below is placed on the
		// chest's tile.
		var cTile = tile;
		tile.DetachPlaceable(this);

		sprite.Play(openedAnimation);

		GlobalSingleton<PPSoundManager>.current.PlaySound(_openSound);

		var ani = AnimationBase.GetAnimation(targetAnimation);
		// The field is tested rather than ani, so ani is played whenever targetAnimation is
		// assigned.
		if (targetAnimation)
		{
			animationSequence.Play(ani, activator, activator.tile);
		}

		if (rewards != null)
		{
			foreach (var reward in rewards)
			{
				// Rewards are added only for the player side, but coin indicators appear for any
				// activator.
				if (activator.player.side == PlayerSide.Player)
				{
					SingletonBehaviour<BattleScene>.current.AddReward(reward);
				}
				if (reward.gold > 0)
				{
					// indicator
                    var indicator = (GameObject)Instantiate(Resources.Load("Indicators/CoinsIndicator"));
					indicator.transform.GetChild(0).GetComponent<PPTextLabel>().text = reward.gold.ToString();
					cTile.AddIndicator(indicator.GetComponent<FieldTileIndicator>(), visualHeight);
				}
			}
		}

        CheckAchievements();

		ApplyEffects(animationSequence, activator);

		// A chest that already starts opened waits 0.2 s; otherwise it waits 1 s so the opening
		// animation can play.
		if (sprite.startSprite == openedAnimation)
		{
			yield return new WaitForSeconds(0.2f);
		}
		else
		{
			yield return new WaitForSeconds(1.0f);
		}

		IPPOpaque opaque = (opacityController ? (IPPOpaque)opacityController : (IPPOpaque)sprite);
		{
			// t runs from 0.5 down to 0, so the opacity 2t falls from 1 to 0 over half a second.
			float t = 0.5f;
			while (t > 0.0f)
			{
				opaque.opacity = 2.0f * t;
				yield return null;
				t -= Time.deltaTime;
			}
		}

		opaque.opacity = 0.0f;

		animationSequence.Finished((s) => { Destroy(gameObject); });
	}

	protected virtual void ApplyEffects(AnimationSequence animationSequence, CreatureStack activator)
	{
		if (effects != null)
		{
			for (int i = 0; i < effects.Length; ++i)
			{
				// Stops applying further effects once the activator dies.
				if (activator.isDead)
				{
					break;
				}

				effects[i].Apply(null, activator, 1, animationSequence);
			}
		}
	}

    protected virtual void CheckAchievements()
    {
    }

    private void Awake()
	{
		_openSound = GlobalSingleton<PPSoundManager>.current.RequestSound(openSound);
	}

	private void OnDestroy()
	{
		GlobalSingleton<PPSoundManager>.current.ReleaseSound(_openSound);
		_openSound = null;
	}

	private void OnDrawGizmos()
	{
		var p = this.transform.position;
		// Draws visualHeight, the height at which the coin indicator is placed.
		Gizmos.DrawLine(p + new Vector3(-10.0f, visualHeight, 0.0f), p + new Vector3(10.0f, visualHeight, 0.0f));
	}
}
