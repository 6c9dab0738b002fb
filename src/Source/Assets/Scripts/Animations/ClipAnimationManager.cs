/*
 * A singleton that retains each registered ClipAnimation. After every SwfManager late update it
 * advances each animation's event queue, and removes and releases those whose UpdateState returns
 * false.
 */
using System.Collections.Generic;
using FTRuntime;
using RalteNex;

public class ClipAnimationManager : Singleton<ClipAnimationManager>
{
	List<ClipAnimation> _animations = new List<ClipAnimation>();
	
	public void Register(ClipAnimation animation)
	{
		if (animation == null)
		{
			return;
		}
		
		_animations.Add(animation.Retain());
	}
	
	public void Unregister(ClipAnimation animation)
	{
		if (animation == null)
		{
			return;
		}
		
		if (_animations.Remove(animation))
		{
			animation.Release();
		}
	}

	protected override void DoAwake()
	{
		base.DoAwake();

		SwfManager.OnAfterLateUpdate += ClipAnimationManager_OnAfterLateUpdate;
	}

	void ClipAnimationManager_OnAfterLateUpdate(SwfManager obj)
	{
		var list = _animations;
		// i advances only when nothing was removed, so removal during the loop skips no entry.
		for (int i = 0; i < list.Count;)
		{
			ClipAnimation animation = list[i];
			if (!animation.UpdateState())
			{
				list.RemoveAt(i);
				animation.Release();
			}
			else
			{
				++i;
			}
		}
	}
}
