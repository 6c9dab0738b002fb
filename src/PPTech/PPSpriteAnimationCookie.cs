using System.Collections.Generic;

// A handle on one playing of a sprite animation: whether it has finished, and the events of the
// frames reached in the sprite's last update. Reference-counted: the sprite holds it while it
// plays, readers Retain it while they look; once released by all it is reused.
public class PPSpriteAnimationCookie
{
	static readonly Stack<PPSpriteAnimationCookie> _pool = new Stack<PPSpriteAnimationCookie>();

	readonly List<string> _currentEvents = new List<string>();
	int _references;

	public bool isFinished { get; internal set; }

	public List<string> currentEvents { get { return _currentEvents; } }

	internal static PPSpriteAnimationCookie Acquire()
	{
		var cookie = _pool.Count > 0 ? _pool.Pop() : new PPSpriteAnimationCookie();
		cookie._references = 1;
		cookie.isFinished = false;
		cookie._currentEvents.Clear();
		return cookie;
	}

	public PPSpriteAnimationCookie Retain()
	{
		_references++;
		return this;
	}

	public void Release()
	{
		if (--_references == 0)
			_pool.Push(this);
	}
}
