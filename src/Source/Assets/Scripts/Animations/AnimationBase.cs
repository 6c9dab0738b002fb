/*
 * Base MonoBehaviour for scene animations that an AnimationSequence can drive. By default it
 * reports itself finished with no event, ignores sequence hooks and stores the owner stack and
 * target tile for subclasses. Its reference counting does nothing: Retain returns the same object
 * and Release is empty.
 */
using UnityEngine;

public abstract class AnimationBase : MonoBehaviour, IAnimation
{
	protected CreatureStack owner;
	protected FieldTile target;
	
	public static AnimationBase GetAnimation(AnimationBase component)
	{
		bool instantiated;
		return GetAnimation(component, out instantiated);
	}
	
	/// <summary>
	/// An inactive component, such as a prefab, is cloned and the clone activated. An active one is
	/// returned as it is, and instantiated tells the caller whether a new object was made.
	/// </summary>
	public static AnimationBase GetAnimation(AnimationBase component, out bool instantiated)
	{
		if (component == null)
		{
			instantiated = false;
			return null;
		}
		
		GameObject go  = component.gameObject;
		if (!go.activeInHierarchy)
		{
			AnimationBase animation = (AnimationBase)Object.Instantiate(component);
			if (!animation.gameObject.activeSelf)
			{
				animation.gameObject.SetActive(true);
			}
			instantiated = true;
			return animation;
		}
		
		instantiated = false;
		return component;
	}
	
	public virtual bool isFinished { get { return true; } }
	public virtual string currentEvent { get { return null; } }
	
	public virtual void SetAnimationSequence(AnimationSequence animationSequence) { }

	public virtual void SetOwner(CreatureStack stack)
	{
		owner = stack;
	}

	public virtual void SetTarget(FieldTile tile)
	{
		target = tile;
	}

	public virtual void ReleaseAnimationSequence(AnimationSequence animationSequence) { }
	public virtual void Play() { }
	public virtual void Stop() { }

	public IAnimation Retain() { return this; }
	RalteNex.IRefCountObject RalteNex.IRefCountObject.Retain() { return this; }
	public void Release() { }
}
