using System;
using System.Collections.Generic;
using UnityEngine;

// A sprite: a named animation of its bundle, played frame by frame, with scale, offset, colour
// and nested opacity. Until something is played it shows its start sprite.
public class PPSprite : PPOpaqueBehaviour
{
	public PPSpriteBundle spriteBundle;
	[PPSpriteProperty]
	public string startSprite;
	public Vector3 startScale = Vector3.one;
	public Vector2 startOffset;
	public Color startColor = Color.white;

	Vector2? _scale;
	Vector2? _offset;
	Color? _color;
	string _sprite;
	PPSpriteAnimation _animation;
	PPSpriteAnimationCookie _cookie;
	float _time;
	float _fps;
	int _frame;
	int _reachedFrame;
	Dictionary<string, Action<string, PPSprite>> _handlers;

	public Vector2 scale { get { return _scale ?? startScale; } set { _scale = value; } }
	public Vector2 offset { get { return _offset ?? startOffset; } set { _offset = value; } }
	public Color color { get { return _color ?? startColor; } set { _color = value; } }

	// The material the sprite is drawn with when ChangeMaterial set one.
	public Material material { get; private set; }

	public string currentSprite { get { return _sprite ?? startSprite; } }
	public PPSpriteAnimation currentAnimation { get { Start(); return _animation; } }
	public int currentFrame { get { return _frame; } }

	public void Start()
	{
		if (_sprite == null)
			Play(startSprite);
	}

	// Plays the named animation of the bundle from its first frame; false when the bundle has none
	// of that name (then the sprite shows nothing, and its cookie is finished at once).
	public bool Play(string name)
	{
		_sprite = name ?? string.Empty;
		_animation = null;
		bool found = spriteBundle && !string.IsNullOrEmpty(name) && spriteBundle.FindAnimation(name, out _animation);
		_time = 0f;
		_frame = 0;
		_reachedFrame = -1;
		_fps = found ? _animation.fps : 0f;
		if (_cookie != null)
		{
			_cookie.isFinished = true;
			_cookie.Release();
		}
		_cookie = PPSpriteAnimationCookie.Acquire();
		_cookie.isFinished = !found;
		return found;
	}

	// Plays the animation only when the bundle has it; otherwise the sprite stays as it is.
	public bool TryPlay(string name)
	{
		PPSpriteAnimation animation;
		return spriteBundle && spriteBundle.FindAnimation(name, out animation) && Play(name);
	}

	public void ChangeBundle(PPSpriteBundle bundle, string sprite = null)
	{
		spriteBundle = bundle;
		Play(sprite ?? currentSprite);
	}

	public void ChangeMaterial(Material material, bool keepTexture)
	{
		var previous = this.material;
		this.material = material && keepTexture && previous ? new Material(material) { mainTexture = previous.mainTexture } : material;
	}

	public void Fps(float fps)
	{
		_time = fps > 0f ? _time * _fps / fps : 0f;
		_fps = fps;
	}

	public float GetTimePerFrame()
	{
		return _fps > 0f ? 1f / _fps : 0f;
	}

	public PPSpriteAnimationCookie GetCookie()
	{
		Start();
		return _cookie;
	}

	// Handler of an event of the animations (a frame event, or "@finished" when one ends).
	public void Event(string name, Action<string, PPSprite> handler)
	{
		if (_handlers == null)
			_handlers = new Dictionary<string, Action<string, PPSprite>>();
		_handlers[name] = handler;
	}

	public void Preload()
	{
		if (spriteBundle)
			spriteBundle.PreloadAnimation(currentSprite);
	}

	// The area the current frame covers, around the sprite's origin, after scale and offset.
	public virtual Rect GetSpriteArea()
	{
		var animation = currentAnimation;
		var area = animation != null ? animation.area : new Rect();
		var s = scale;
		var o = offset;
		float x1 = area.xMin * s.x + o.x, x2 = area.xMax * s.x + o.x;
		float y1 = area.yMin * s.y + o.y, y2 = area.yMax * s.y + o.y;
		return new Rect(Mathf.Min(x1, x2), Mathf.Min(y1, y2), Mathf.Abs(x2 - x1), Mathf.Abs(y2 - y1));
	}

	void Update()
	{
		if (_cookie == null)
			return;
		_cookie.currentEvents.Clear();
		if (_animation == null || _cookie.isFinished)
			return;
		_time += Time.deltaTime;
		int count = Mathf.Max(1, _animation.frameCount);
		int reached = _fps > 0f ? Mathf.FloorToInt(_time * _fps) : 0;
		bool finished = !_animation.loop && (_fps <= 0f || _time * _fps >= count);
		if (!_animation.loop)
			reached = Mathf.Min(reached, count - 1);
		int first = Mathf.Max(_reachedFrame + 1, reached - count + 1);
		_reachedFrame = reached;
		_frame = reached % count;
		var cookie = _cookie;
		for (int f = first; f <= reached && _cookie == cookie; f++)
			RaiseFrameEvents(f % count);
		if (finished && _cookie == cookie)
		{
			cookie.isFinished = true;
			Raise("@finished");
		}
	}

	void RaiseFrameEvents(int frame)
	{
		var events = _animation.events;
		var cookie = _cookie;
		for (int i = 0; events != null && i < events.Length && _cookie == cookie; i++)
		{
			if (events[i] == null || events[i].frame != frame)
				continue;
			_cookie.currentEvents.Add(events[i].name);
			Raise(events[i].name);
		}
	}

	void Raise(string name)
	{
		Action<string, PPSprite> handler;
		if (_handlers != null && _handlers.TryGetValue(name, out handler) && handler != null)
			handler(name, this);
	}
}
