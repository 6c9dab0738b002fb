/*
 * A full-screen quad that fades between transparent and a target opacity at one full unit per
 * quarter second. Show and Hide start ShowCoroutine or HideCoroutine. Each opacity change updates
 * vertex alpha through UpdateState, which creates a quad sized to the camera when opacity rises
 * above zero and returns it to PPQuadMeshFactory at zero. Faders made by Create are standalone and
 * destroy their own GameObject once hidden. Calls made before Start only record the target, and
 * Start applies it.
 */
using UnityEngine;
using System.Collections;

public class AnimatedFader : MonoBehaviour, IPPOpaque
{
	static Material s_defaultMaterial;
	
	public Material material;
	
	MeshRenderer _renderer;
	MeshFilter _filter;
	PPQuadMesh _mesh;

	float _opacity;

	bool _isStarted;
	Camera _camera;
	bool _standalone;

	bool _hiding;
	bool _showing;
	float _targetOpacity;

	public float opacity
	{
		get
		{
			return _opacity;
		}
		set
		{
			// Values are clamped to 0..1, and an unchanged value skips the mesh update.
			value = Mathf.Clamp01(value);
			if (value == _opacity)
			{
				return;
			}
			_opacity = value;
			if (_isStarted)
			{
				UpdateState();
			}
		}
	}
	
	public static AnimatedFader Create(float z, Material material = null)
	{
		GameObject go = new GameObject("AnimatedFader");
		go.transform.position = new Vector3(0, 0, z);
		
		AnimatedFader fader = go.AddComponent<AnimatedFader>();
		
		// Without a material, a shared black material is loaded from Resources once and cached.
		if (!material)
		{
			if (!s_defaultMaterial)
			{
				s_defaultMaterial = (Material)Resources.Load("RalteNex/Materials/Black");
			}
			material = s_defaultMaterial;
		}
		fader.material = material;
		fader._standalone = true;
		
		return fader;
	}
	
	public void Show(float opacity)
	{
		// Show is ignored while hiding. While already showing, a new target is not applied.
		if (_hiding)
		{
			return;
		}
		
		if (!_showing)
		{
			_targetOpacity = Mathf.Clamp01(opacity);
			
			if (!_isStarted)
			{
				return;
			}

			if (this.opacity < _targetOpacity)
			{
				StartCoroutine("ShowCoroutine");
			}
		}
	}
	
	public void Hide()
	{
		if (_showing)
		{
			StopCoroutine("ShowCoroutine");
			_showing = false;
		}
		
		if (!_hiding)
		{
			_targetOpacity = 0;
			
			// Before Start no coroutine can run, so a standalone fader is destroyed at once and
			// any other jumps to 0.
			if (!_isStarted)
			{
				if (_standalone)
				{
					Destroy(gameObject);
				}
				else
				{
					opacity = 0;
				}
				return;
			}

			StartCoroutine("HideCoroutine");
		}
	}

	IEnumerator HideCoroutine()
	{
		_hiding = true;

		do
		{
			// Each frame lowers opacity by deltaTime/0.25, so a full fade from 1 to 0 takes about
			// 0.25 s at any frame rate.
			opacity -= Time.deltaTime / 0.25f;
			yield return null;
		} while (opacity > 0);

		_hiding = false;

		if (_standalone)
		{
			Destroy(gameObject);
		}
	}
	
	IEnumerator ShowCoroutine()
	{
		_showing = true;

		float value = opacity + Time.deltaTime / 0.25f;
		while (value < _targetOpacity)
		{
			opacity = value;
			yield return null;
			
			value += Time.deltaTime / 0.25f;
		}
		
		// The loop stops once the next step would reach the target, so the final value is set
		// exactly rather than overshooting.
		opacity = _targetOpacity;
		
		_showing = false;
	}

	public void UpdateCamera()
	{
		// The cached camera is kept while it still renders this fader's layer.
		if (_camera != null && (_camera.cullingMask & (1 << gameObject.layer)) != 0)
		{
			return;
		}

		Camera cam = null;
		Camera[] allCameras = Camera.allCameras;
		for (int i = 0; i < allCameras.Length; i++)
		{
			// When several cameras render the layer, the last one in Camera.allCameras wins.
			if ((allCameras[i].cullingMask & (1 << gameObject.layer)) != 0)
			{
				cam = allCameras[i];
			}
		}
		if (cam != null)
		{
			_camera = cam;

			if (_mesh != null)
			{
				float h = _camera.orthographicSize;
				float w = _camera.aspect * h;
				// add extra pixel strip to avoid display artifacts near the cam side
				w += 1;
				h += 1;

				// The quad is resized to cover the view plus a one-unit margin. Example:
				// orthographicSize 5 and aspect 1.6 give w 9 and h 6, a rect of (-9, -6, 18, 12).
				_mesh.Adjust(
					new Rect(-w, -h, 2 * w, 2 * h),
					Vector2.one,
					Vector2.zero,
					new Rect(0, 0, 1, 1)
				);
			}

			Vector3 pos = _camera.transform.position;
			// The fader follows the camera in x and y but keeps its own depth.
			pos.z = transform.position.z;
			transform.position = pos;
		}
	}
	
	void Start()
	{
		_isStarted = true;
		
		_filter = GetComponent<MeshFilter>();
		if (_filter == null)
		{
			_filter = gameObject.AddComponent<MeshFilter>();
		}

		_renderer = GetComponent<MeshRenderer>();
		if (_renderer == null)
		{
			_renderer = gameObject.AddComponent<MeshRenderer>();
		}
		
		_renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		_renderer.receiveShadows = false;

		_renderer.sharedMaterial = material;

		if (_camera == null)
		{
			_camera = Camera.main;
		}

		UpdateState();
		
		// Applies a Show target recorded before Start.
		if (opacity < _targetOpacity)
		{
			StartCoroutine("ShowCoroutine");
		}
	}
	
	void OnDestroy()
	{
		if (_mesh != null)
		{
			PPQuadMeshFactory.Release(_mesh);
		}
	}
	
	void UpdateState()
	{
		if (_opacity > 0)
		{
			if (_mesh == null)
			{
				if (!_standalone)
				{
					// A fader that was not made by Create is placed at z 5.
					transform.position = new Vector3(0, 0, 5);
				}

				float h = _camera.orthographicSize;
				float w = _camera.aspect * h;
				// add extra pixel strip to avoid display artifacts near the cam side
				w += 1;
				h += 1;

				// On creation the quad's width is stretched by a further factor of 1.2 beyond the
				// margin.
				_mesh = PPQuadMeshFactory.Acquire(
					new Rect(-w * 1.2f, -h, 2 * w * 1.2f, 2 * h),
					Vector2.one,
					Vector2.zero,
					new Rect(0, 0, 1, 1),
					this
				);

				_filter.mesh = _mesh.Mesh;
			}
			
			for (int i = _mesh.Colors.Length - 1; i >= 0; --i)
			{
				// Alpha is floor(256 × opacity), capped at 255: opacity 1 gives 255 and 0.5 gives
				// 128.
				_mesh.Colors[i].a = (byte)Mathf.Clamp(Mathf.FloorToInt(256 * _opacity),
					0, 255);
			}
			
			_mesh.Mesh.colors32 = _mesh.Colors;

			_renderer.enabled = true;
		}
		else
		{
			_renderer.enabled = false;
			_filter.mesh = null;

			if (_mesh != null)
			{
				PPQuadMeshFactory.Release(_mesh);
				_mesh = null;
			}
		}
	}
}
