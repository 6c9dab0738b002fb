/*
 * A projectile that shows an SWF clip and a set of particle effects while visible. Show and Hide
 * only record visibility until Start runs. Start looks up the controller, the opacity component
 * and the enclosing CreatureClip's asset name, then applies the recorded state. Showing sets
 * opacity to 1 and plays the named clip for that class; hiding stops particles, sets opacity to 0
 * and clears the clip.
 */
using UnityEngine;

using FTRuntime;
using RalteNex;

public class ClipProjectile : ProjectileBase
{
	public ParticleReference[] particleReferences;
	
	[CreatureAnimation]
	public string clipAnimation;
	
	SwfClipController _controller;
	CreatureSwf _creatureAnimations;
	IPPOpaque _opaque;
	
	bool _visible;
	bool _started;
	string _className;
	
	public override bool isHiding
	{
		// True while the projectile is invisible but some particle effect is still alive, meaning
		// it is still dying out.
		get
		{
			if (_visible)
			{
				return false;
			}
			
			if (particleReferences != null)
			{
				for (int i = 0; i < particleReferences.Length; ++i)
				{
					if (particleReferences[i] != null
						&& particleReferences[i].IsAlive())
					{
						return true;
					}
				}
			}
			return false;
		}
	}
	
	public override void Show()
	{
		_visible = true;
		if (!_started)
		{
			return;
		}
		
		if (_opaque != null)
		{
			_opaque.opacity = 1;
		}

		if (_controller != null)
		{
			// The creature animation set is looked up by class name on first need and then cached.
			// Unity's bool check makes a destroyed set be looked up again.
			if (!_creatureAnimations)
			{
				_creatureAnimations = CreatureSwf.Find(_className);
			}
			if (_creatureAnimations != null)
			{
				var asset = _creatureAnimations.FindClipAsset(clipAnimation);
				_controller.clip.clip = asset.asset;
				_controller.loopMode = asset.loopMode;
				_controller.Play(true);
			}
		}

		if (particleReferences != null)
		{
			foreach (ParticleReference particleReference in particleReferences)
			{
				particleReference.Play();
			}
		}
	}
	
	public override void Hide()
	{
		_visible = false;
		if (!_started)
		{
			return;
		}
		
		if (particleReferences != null)
		{
			foreach (ParticleReference particleReference in particleReferences)
			{
				particleReference.Stop();
			}
		}
		
		if (_opaque != null)
		{
			_opaque.opacity = 0;
		}

		if (_controller != null)
		{
			_controller.clip.clip = null;
		}
	}
	
	void Start()
	{
		_started = true;
		
		_controller = GetComponent<SwfClipController>();
		_opaque = GetComponent<SwfClipOpacity>();
		CreatureClip parentAnim = GetComponentInParent<CreatureClip>();
		if (parentAnim)
		{
			_className = parentAnim.clipAssetName;
		}

		if (_visible)
		{
			Show();
		}
		else
		{
			Hide();
		}
	}

	/// <summary>
	/// The new name is used on the next Show.
	/// </summary>
	public override void SetAnimation(string animation)
	{
		clipAnimation = animation;
	}
}
