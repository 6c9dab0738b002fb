using UnityEngine;

/// <summary>
/// <para>Base class to provide a common interface for projectiles.</para>
/// </summary>
public class ProjectileBase : MonoBehaviour
{
    /// <summary>
    /// Shows the projectile.
    /// </summary>
    public virtual void Show()
    {
        // empty
    }
    
    /// <summary>
    /// Hides the projectile. This can either trigger destruction of the object or a fade out/hiding animation of the projectile.
    /// From now on as long as the isHiding is true do not call Show anymore and just keep the projectile moving at the current speed if it has moved.
    /// </summary>
    public virtual void Hide()
    {
        // empty
    }
    
    /// <summary>
    /// Sets the animation which should be played by the projectile.
    /// </summary>
    /// <param name="animation">Name of the animation or description for the animation.</param>
    public virtual void SetAnimation(string animation)
    {
        // empty
    }
    
    /// <summary>
    /// True while a hide effect is still running, and callers must not call Show during that time.
    /// The base class never hides, so waitForProjectileToHide never waits on it.
    /// </summary>
    public virtual bool isHiding {
        get {
            return false;
        }
    }
}
