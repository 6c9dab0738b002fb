using UnityEngine;
using System.Collections;
using RalteNex;

/// <summary>
/// <para>Plays and controls a projectile object.</para>
/// <para>This animation replaces MoveAnimationBase, which is going to be removed.</para>
/// </summary>
public class ProjectileAnimation : AnimationBase
{        
    /// <summary>
    /// The projectile which should be animated.
    /// </summary>
    public ProjectileBase projectile;
    
    /// <summary>
    /// If true a new projectile will be cloned from the given projectile. This should only be used if the original projectile is a non-unique prefab.
    /// </summary>
    public bool cloneProjectile;
    
    /// <summary>
    /// The speed of the projectile in points per second. Overrides projectileTime.
    /// </summary>
    public float projectileSpeed;
    
    /// <summary>
    /// The time the projectile should take to travel the distance. Overriden by projectileSpeed.
    /// </summary>
    public float projectileTime;
    
    /// <summary>
    /// The rotation of the projectile about each second.
    /// </summary>
    public float projectileRotation;
    
    /// <summary>
    /// If true the projectile will be flipped on x axis when it travels to the left.
    /// </summary>
    public bool flipOnRotation; 
    
    public bool alignRotationWithDirection = true;
    
    /// <summary>
    /// <para>The start position of the projectile in the coordinate system of the source creature stack tile.</para>
    /// <para>The y-value is used to position the projectile in the height of the creature in order to align the projectile with the creature's hand.</para>
    /// <para>Expected to differ from the y-value depending on the source creature visual.</para>
    /// <para>Could be setup as x-value differs from the x tile position of the source creature.</para>
    /// </summary>
    public Vector2 projectileOffset;
    
    /// <summary>
    /// <para>The target position of the projectile in the coordinate system of the target creature stack tile.</para>
    /// <para>The y-value is used to position the projectile in the height of the creature in order to align the projectile with the creature's center.</para>
    /// <para>Could be setup as x-value differs from the x tile position of the target creature.</para>
    /// </summary>
    public Vector2 projectileTargetOffset;
    
    /// <summary>
    /// The start position offset for the projectile measured from the projectile's start position toward the target tile position.
    /// </summary>
    public float startPositionOffset;
    
    public bool waitForProjectileToHide;
    
    /// <summary>
    /// Event to send to linked animations. Usually a "apply" event is expected to be present in the linked animations. This event happens at the moment the animation finishes playing.
    /// </summary>
    public string finishEvent = "apply";
    
    /// <summary>
    /// A value of -1 disables skipping. A value of 0 skips only at distance 0 or on the owner's own
    /// tile.
    /// </summary>
    public int skipRange = -1;
    
    protected bool _isFinished;
    protected string _currentEvent;
    
    /// <summary>
    /// Keeps the exact coroutine instance so a replay or release stops that run.
    /// </summary>
    IEnumerator _animate;

    /// <summary>
    /// Returns the finishEvent as soon as the animation has finished playing, null otherwise.
    /// </summary>
    public override string currentEvent {
        get { return _currentEvent; }
    }
    
    /// <summary>
    /// Returns true if the animation has finished playing, false otherwise
    /// </summary>
    public override bool isFinished {
        get { return _isFinished; }
    }

    public override void Play ()
    {
        if (_animate != null)
        {
            StopCoroutine (_animate);
            _animate = null;
        }

        // The Unity object test also treats destroyed owners and targets as absent.
        if (skipRange >= 0 && owner && target) {
            if (owner.tile == target || SingletonBehaviour<BattleScene>.current.GetDistance (owner.tile.index, target.index, null) <= skipRange) {
                _isFinished = false;
                _currentEvent = null;
                StartCoroutine (_animate = AnimateSkip ());
                return;
            }
        }
        
        _isFinished = false;
        _currentEvent = null;
        StartCoroutine (_animate = Animate ());
    }
    
    /// <summary>
    /// Callback used by the animation sequence to clean up the animation once the sequence has finished playing.
    /// </summary>
    /// <param name="animationSequence">Animation sequence that has finished and wants to clean up this animation.</param>
    public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
    {
        if (_animate != null)
        {
            StopCoroutine(_animate);
            _animate = null;
        }
    }

    /// <summary>
    /// Skip path: waits one frame, reports finishEvent for exactly one frame, then finishes. Linked
    /// animations still get the event without any flight.
    /// </summary>
    protected IEnumerator AnimateSkip ()
    {
        yield return null;
        _currentEvent = finishEvent;
        yield return null;
        _isFinished = true;
        _currentEvent = null;
        _animate = null;
    }

    private IEnumerator Animate()
    {
        // Spin is mirrored when the owner faces left.
        float rotation = owner.creature.isLookingLeft ? -projectileRotation : projectileRotation;
        
        Vector3 from = owner.transform.position;
        from.y += projectileOffset.y;
        // projectileOffset.x is measured in the owner's facing direction.
        if (!owner.creature.isLookingLeft)
            from.x += projectileOffset.x;
        else
            from.x -= projectileOffset.x;

        Vector3 to = target.transform.position;
        
        // Only a live creature shifts the aim point, mirrored by the target creature's facing.
        // Otherwise the projectile aims at the tile position.
        if (target.creature != null && !target.creature.isDead)
        {
            to.y += projectileTargetOffset.y;
            if (!target.creature.creature.isLookingLeft)
                to.x += projectileTargetOffset.x;
            else
                to.x -= projectileTargetOffset.x;
        }
        
        Vector3 direction;
        float distance = (to - from).NormalizeV2(out direction);
        
        // An offset of zero, or one at or beyond the distance, is ignored and the flight starts at
        // from.
        if (startPositionOffset > 0.0f && startPositionOffset < distance)
        {
            distance = distance - startPositionOffset;
            from = from + startPositionOffset * direction;
        }
        
        float pathPassed = 0.0f;
        
        ProjectileBase projectileToAnimate;
        if (cloneProjectile)
        {
            projectileToAnimate = Instantiate(projectile) as ProjectileBase;
            projectileToAnimate.transform.parent = transform;
            projectileToAnimate.gameObject.SetActive(true);
        }
        else
        {
            projectileToAnimate = projectile;
        }
        
        Transform projectileTransform = projectileToAnimate.transform;
        // Saved so the shared projectile can be restored after the flight.
        Vector3 localPosition = projectileTransform.position;
        Quaternion localRotation = projectileTransform.rotation;
        Vector3 localScale = projectileTransform.localScale;
        
        if (direction.x < 0 && flipOnRotation)
            projectileTransform.localScale = new Vector3(-localScale.x, localScale.y, localScale.z);
        
        if (alignRotationWithDirection)
        {
            
            // With the negative x scale already mirroring the sprite, the rotation is built from
            // the x-mirrored direction.
            if (direction.x < 0 && flipOnRotation)
                projectileTransform.rotation = Extensions.RotationRightV2(new Vector3(-direction.x, direction.y, direction.z));
            else
                projectileTransform.rotation = Extensions.RotationRightV2(direction);
        }
        
       
        Vector3 startPosition = from;
        // z is the field depth for the current y minus 50, and it is recomputed every frame as y
        // changes.
        startPosition.z = owner.tile.field.GetZForY(startPosition.y) - 50.0f;
        projectileTransform.position = startPosition;
        projectileToAnimate.Show();

        // Speed wins over time. 300 units over 0.5 s gives 600 per second.
        float s = projectileSpeed;
        if (s == 0.0f && projectileTime != 0.0f)
        {
            s = distance / projectileTime;
        }
        
        while (pathPassed < distance)
        {
            // Yields first, so the start pose is shown for one frame. The last step may overshoot
            // distance.
            yield return null;
            
            pathPassed += s * Time.deltaTime;
            
            Vector3 position = from + pathPassed * direction;
            position.z = owner.tile.field.GetZForY(position.y) - 50.0f;
            projectileTransform.position = position;
            
            // projectileRotation is applied in degrees per second and accumulates on top of the
            // initial rotation.
            if (rotation != 0)
                projectileTransform.rotation *= Quaternion.AngleAxis(rotation * Time.deltaTime, Vector3.forward);
        }
        
        projectileToAnimate.Hide();
        
        // finishEvent is visible for exactly one frame, and it comes after the hide.
        _currentEvent = finishEvent;
        yield return null;
        _currentEvent = null;
        
        // Waits only when asked to. The base ProjectileBase never reports hiding.
        while (waitForProjectileToHide && projectileToAnimate.isHiding)
        {
            yield return null;
        }
        
        if (cloneProjectile)
        {
            Destroy(projectileToAnimate.gameObject);
        }
        else
        {
            projectileTransform.position = localPosition;
            projectileTransform.rotation = localRotation;
            projectileTransform.localScale = localScale;
        }
        
        // Finished is set only after the cleanup, so the projectile is already gone or restored by
        // then.
        _isFinished = true;
        _animate = null;
    }
}
