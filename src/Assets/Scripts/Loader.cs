using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The loading screen between scenes: LoadLevel shows it and loads the scene; the new scene's screen takes it with
/// FinishLoading and hides it once it is ready.
/// </summary>
public class Loader : MonoBehaviour
{
	private static Loader s_current;

	public bool isVisible { get { return gameObject.activeSelf; } }

	public static void LoadLevel(string name)
	{
		Show();
		SceneManager.LoadScene(name);
	}

	public static Loader FinishLoading()
	{
		return Show();
	}

	public Coroutine Hide()
	{
		return isVisible ? StartCoroutine(HideCoroutine()) : null;
	}

	private IEnumerator HideCoroutine()
	{
		yield return null;
		gameObject.SetActive(false);
	}

	private static Loader Show()
	{
		if (!s_current)
		{
			var go = new GameObject("Loader");
			DontDestroyOnLoad(go);
			s_current = go.AddComponent<Loader>();
		}
		s_current.gameObject.SetActive(true);
		return s_current;
	}
}
