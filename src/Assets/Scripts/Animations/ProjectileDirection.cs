/*
 * Flies a projectile in a straight line from the owner toward the grid tile at the owner's index
 * plus projectileDirection. At the end it exposes finishEvent for one frame and then either
 * destroys a cloned projectile or puts the shared one back where it was. Play restarts the Animate
 * coroutine, stopping any run already in progress, while ReleaseAnimationSequence only stops it.
 * Callers poll the coroutine's progress through currentEvent and isFinished. The speed is
 * projectileSpeed, or distance divided by projectileTime when projectileSpeed is zero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using RalteNex;

public class ProjectileDirectionAnimation : AnimationBase
{

    public ProjectileBase projectile;
    public bool cloneProjectile;
    public float projectileSpeed;
    public float projectileTime;
    public float projectileRotation;
    public IntVector2 projectileDirection;
    public bool flipOnRotation;
    public Vector2 projectileOffset;
    public Vector2 projectileTargetOffset;
    public float startPositionOffset;
    public bool alignRotationWithDirection = true;
    public bool waitForProjectileToHide;

    private bool _isFinished;
    private string _currentEvent;
    private IEnumerator _animate;

    //-------------------------------------------------//

    public string finishEvent = "apply"; 

    //-------------------------------------------------//

    public override string currentEvent { get { return _currentEvent; } }
    public override bool isFinished { get { return _isFinished; } }

    //-------------------------------------------------//

    public override void Play()
    {
        // Stopping the previous run first keeps two coroutines from driving the same transform at
        // once; the interrupted run leaves the projectile wherever it was.
        if (_animate != null) 
        { 
            StopCoroutine(_animate); 
            _animate = null; 
        }

        _isFinished = false;
        _currentEvent = null;

        StartCoroutine(_animate = this.Animate());
    }

    /// <summary>
    /// Only stops the movement: the transform is not restored, a clone is not destroyed and
    /// _isFinished keeps its current value.
    /// </summary>
    public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
    {
        if (_animate != null) 
        { 
            StopCoroutine(_animate); 
            _animate = null; 
        }
    }

	//-------------------------------------------------//
    IEnumerator Animate()
    {
		//set vector for angle add, depending on critter orientation
		float toAdd = owner.creature.isLookingLeft ? -projectileRotation : projectileRotation;
		
		// The x offset is mirrored by facing: with offset (1, 0.5) and the owner at (2, 0) looking
		// left, origin becomes (1, 0.5).
		Vector3 origin = owner.transform.position;
        origin.y += projectileOffset.y;
        if (!owner.creature.isLookingLeft) { origin.x += projectileOffset.x; } else { origin.x -= projectileOffset.x; }

        // The target offset is added as is, without the facing mirror used for the origin.
        Vector3 target = Field.current.GetPositionAtIndex(owner.tile.index + projectileDirection);
        target.y += projectileTargetOffset.y;
        target.x += projectileTargetOffset.x;

        Vector3 direction;
        // distance receives the returned length and direction the out vector; below, origin + done
        // * direction walks the path as done goes from 0 to distance.
        float distance = (target - origin).NormalizeV2(out direction);

        // Skips the first startPositionOffset units of the path, but only when that leaves some
        // path: distance 5 with offset 2 starts 2 units along and travels 3.
        if (startPositionOffset > 0 && startPositionOffset < distance)
        {
            distance -= startPositionOffset;
            origin += startPositionOffset * direction;
        }

        float done = 0.0f;

        ProjectileBase proj;
        if (cloneProjectile)
        {
            proj = GameObject.Instantiate(projectile);
            proj.gameObject.SetActive(true);
        }
        else
        {
            proj = projectile;
        }

        Transform projectileTransform = proj.transform;
        // Saved so a shared, non-cloned projectile can be put back exactly as it was when the
        // flight ends.
        Vector3 originPosition = projectileTransform.position;
        Quaternion originRotation = projectileTransform.rotation;
        Vector3 originScale = projectileTransform.localScale;

        // When flying left with flipOnRotation, the sprite is mirrored and its rotation is taken
        // from the mirrored direction, so the flipped art still points along the path.
        if (direction.x < 0 && flipOnRotation)
        {
            projectileTransform.localScale = new Vector3(-originScale.x, originScale.y, originScale.z);
        }

        if (alignRotationWithDirection) 
        {
            if (direction.x < 0 && flipOnRotation)
            {
                projectileTransform.rotation = new Vector3(-direction.x, direction.y, direction.z).RotationRightV2();
            }
            else
            {
                projectileTransform.rotation = direction.RotationRightV2();
            }
        }

        Vector3 pos = origin;
        // Depth is derived from height on the field, minus 10, and is recomputed every frame as y
        // changes.
        pos.z = owner.tile.field.GetZForY(pos.y) - 10.0f;
        projectileTransform.position = pos;

        proj.Show();
		
		float speed = projectileSpeed; 
		
		// Example: speed 0, projectileTime 2 and distance 6 give a speed of 3 units per second.
		if (speed == 0 && projectileTime != 0) {
			speed = distance / projectileTime;
		}
        while (done < distance)
        {
            yield return null;

            // done may pass distance on the last frame, placing the projectile slightly beyond the
            // target for that frame.
            done += speed * Time.deltaTime;

            pos = origin + done * direction;
            pos.z = owner.tile.field.GetZForY(pos.y) - 10.0f;
            projectileTransform.position = pos;

			// Spin of toAdd degrees per second about z, with the sign mirrored by the owner's
			// facing, applied on top of any aligned rotation.
			if (toAdd != 0) {
				projectileTransform.rotation = projectileTransform.rotation * Quaternion.AngleAxis(toAdd * Time.deltaTime, Vector3.forward);
			}
        }

        proj.Hide();

        // The event is visible for exactly one frame, so pollers must read currentEvent every
        // frame.
        _currentEvent = finishEvent;
        yield return null;
        _currentEvent = null;

        while (waitForProjectileToHide && proj.isHiding) { yield return null; }

        if (cloneProjectile)
        {
            GameObject.Destroy(proj.gameObject);
        }
        else
        {
            projectileTransform.position = originPosition;
            projectileTransform.rotation = originRotation;
            projectileTransform.localScale = originScale;
        }
        _isFinished = true;

        // Clearing the handle keeps a later Play from trying to stop a coroutine that has already
        // ended.
        _animate = null;
    }
}
