/*
 * Creature implementation that plays actions as SWF clips on one SwfClipController, resolving each
 * action name to a clip asset through a CreatureSwf looked up by clipAssetName. GetAnimation wraps
 * the controller in a pooled ClipAnimation, releasing the previous wrapper. Facing is done by
 * mirroring the x scale. The controller's stop event, with the asset marked by SetFinishedEvent,
 * brings the creature back to idle after a rare clip.
 */
using UnityEngine;
using FTRuntime;
using RalteNex;

[ExecuteInEditMode]
public class CreatureClip: Creature
{
	public FTRuntime.SwfClipController clipController;
	[CreatureAnimation] public string deadAnimation;
	[SerializeField] [CreatureSwfSelect] private string _clipAssetName;
	public string[] preloadSwfs;

	public string clipAssetName { get { return _clipAssetName.IfEmpty(metadata.className); }}

	private SwfClipOpacity _clipOpacity;
	public ClipAnimation lastClipAnimation { get; private set; }

	private IPPOpaque _opaque;
	/// <summary>
	/// Resolved once on first access, preferring opacityController over the SwfClipOpacity found in
	/// OnAwake; later controller changes do not alter the cached choice.
	/// </summary>
	public override IPPOpaque opaque { get { return _opaque ?? (_opaque = opacityController ? (IPPOpaque)opacityController : _clipOpacity); } }

	protected override float GetStartOpacity() { return opacityController ? opacityController.startOpacity : 1f; }

	/// <summary>
	/// With fixedOrientation the player's facing overrides the request. Scale is flipped only when
	/// the facing changes, so repeated calls never flip back.
	/// </summary>
	public override void Look(bool left)
	{
		if(fixedOrientation)
		{
			left = stack.player.lookLeft;
		}

		if(_lookLeft == left) return;
		_lookLeft = left;
		var ls = transform.localScale;
		ls.x = -ls.x;
		transform.localScale = ls;
	}

	FTRuntime.SwfClipAsset _lastAsset;
	CreatureSwf _creatureSwf;

	/// <summary>
	/// An action without an asset clears the clip and plays it once. rateScale is reset to 1 so an
	/// earlier SetFps does not carry over, and _lastAsset is cleared so stopping the new clip
	/// returns to idle only if SetFinishedEvent marks it.
	/// </summary>
	public override void Play(string action)
	{
		if(!_creatureSwf)
			_creatureSwf = CreatureSwf.Find(clipAssetName);

		var clipAssetInfo = (_creatureSwf != null) ? _creatureSwf.FindClipAsset(action) : null;
		if(clipAssetInfo != null && clipAssetInfo.asset != null)
		{
			clipController.clip.clip = clipAssetInfo.asset;
			clipController.loopMode = clipAssetInfo.loopMode;
			clipController.rateScale = 1;
			clipController.Play(true);
			_lastAsset = null;
		}
		else
		{
			clipController.clip.clip = null;
			clipController.loopMode = FTRuntime.SwfClipController.LoopModes.Once;
			clipController.rateScale = 1;
			clipController.Play(true);
			_lastAsset = null;
		}
	}

	public override void SetFps(float fps)
	{
		if(clipController != null && clipController.clip != null)
		{
			// Rate is the ratio of the wanted fps to the clip's frame rate: 12 fps on a 24 fps
			// clip gives 0.5.
			clipController.rateScale = (fps > 0) ? (fps / clipController.clip.frameRate) : 1;
		}
	}

	public override IAnimation GetAnimation()
	{
		if(lastClipAnimation != null) lastClipAnimation.Release();
		return lastClipAnimation = ClipAnimation.Acquire(clipController);
	}

	protected override void OnAwake()
	{
		_clipOpacity = GetComponent<SwfClipOpacity>();

		if(preloadSwfs != null && preloadSwfs.Length > 0)
		{
			for(var i = preloadSwfs.Length - 1; i >= 0; i--)
			{
				if(string.IsNullOrEmpty(preloadSwfs[i]))
					continue;
				CreatureSwf.Find(preloadSwfs[i]);
			}
		}
	}

	/// <summary>
	/// When the marked clip stops while idle, _isIdle is cleared so SetIdle does not return early
	/// and restarts the idle loop.
	/// </summary>
	protected override void OnStart()
	{
		clipController.OnStopPlayingEvent += delegate(SwfClipController p)
		{
			if(clipController.clip.clip == _lastAsset && _isIdle)
			{
				_isIdle = false;
				SetIdle();
			}
			_lastAsset = null;
		};
	}

	protected override void OnDestroy()
	{
		if(lastClipAnimation != null)
		{
			lastClipAnimation.Release();
			lastClipAnimation = null;
		}

		base.OnDestroy();
	}

	public override void SetOpacityController(PPOpacityController controller)
	{
		if(_clipOpacity) _clipOpacity.opacityController = controller;
	}

	public override void SetFinishedEvent() { _lastAsset = clipController.clip.clip; }

	public override void SetMaterial(Material material) {}

	public override float opacityPhantom { get { return 0.7f; } }

	protected override void ConfigureDeadVisual()
	{
		// The dead clip is played before the base dims the creature.
		Play(deadAnimation);
		base.ConfigureDeadVisual();
	}
}
