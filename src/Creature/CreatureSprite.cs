/*
 * Implements the Creature rendering hooks on a single PPSprite. Playback, frame rate, material,
 * the opacity controller and the finished event are all forwarded to that sprite, and facing is
 * done by mirroring its x scale. Opacity reads use opacityController when one is set and fall back
 * to the sprite.
 */
using UnityEngine;
using BravelandOnline;
using RalteNex;

public class CreatureSprite : Creature 
{
    public PPSprite sprite;
    IPPOpaque _opaque;

    protected override float GetStartOpacity()
    {
        return opacityController ? opacityController.startOpacity : sprite ? sprite.startOpacity : 1;
    }

    public override IPPOpaque opaque
    {
        // Resolved on first read and then cached, so later changes to opacityController do not
        // change what this returns.
        get { return _opaque ?? (_opaque = opacityController ? (IPPOpaque)opacityController : sprite); }
    }

    public override void Look(bool left)
    {
        if (fixedOrientation)
            left = stack.player.lookLeft;

        // _lookLeft holds the current facing, so the flip below runs only when the facing changes;
        // two calls to Look(true) in a row mirror the sprite once.
        if (_lookLeft == left) return;

        _lookLeft = left;

        var scale = sprite.scale;
        scale.x = -scale.x;
        sprite.scale = scale;
    }

    public override void Play(string action)
    {
        sprite.Play(action);
    }

    public override void SetFps(float fps)
    {
        sprite.Fps(fps);
    }

    public override IAnimation GetAnimation()
    {
        return SpriteAnimation.Acquire(sprite).AutoRelease();
    }

    protected override void OnAwake()
    {
        if (sprite != null && sprite.spriteBundle != null) 
        {
            sprite.spriteBundle.Preload();
        }
    }

    protected override void OnStart() { }

    public override void SetOpacityController(PPOpacityController controller)
    {
        sprite.opacityController = controller;
    }

    public override void SetFinishedEvent()
    {
        sprite.Event("@finished", (n, s) => 
        {
            if (_isIdle)
            {
                _isIdle = false;
                SetIdle();
            }
        });
    }

    public override void SetMaterial(Material material)
    {
        if (material)
        {
            sprite.ChangeMaterial(material, true);
        }
    }
    
    public override float opacityPhantom { get { return 1f; } }
}
