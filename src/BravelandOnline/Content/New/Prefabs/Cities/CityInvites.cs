/*
 * Fills the city's invitee figures from the current register provider and shows a tappable bubble
 * over the first one. Start launches GetInvitees, which waits for the provider's request. It then
 * copies as many invitees as there are mans, calls Init on each and calls ShowBubble.
 */
using System.Collections;
using UnityEngine;
using RalteNex;
using BravelandOnline;
using BravelandOnline.Core;

public class CityInvites : MonoBehaviour
{
    public CityMan[] mans;

    public string inviteesResult { get; set; }

	private void Start ()
    {
		StartCoroutine (GetInvitees());
	}

	public IEnumerator GetInvitees()
	{
		var provider = RegisterProvider.GetRegisterProvider(Player.current.cache.registerType);

		var result = provider.GetInvitees();
		while (!result.IsCompleted)
			yield return null;

		if (!result.IsSuccessful)
			yield break;

		// Copies up to the shorter of mans and the result, so extra invitees or extra figures are
		// ignored.
		for (int i = 0; i < Mathf.Min(mans.Length, result.data.Length); ++i)
        {
			mans[i].isActive = true;
			mans[i].id = result.data [i].id;
			mans[i].invName = result.data [i].invName;
			mans[i].isFemale = result.data [i].isFemale;
			mans [i].Init ();
		}


		ShowBubble();
	}

	bool ShowRandomBubble()
	{
		int[] cands = new int[mans.Length];

		for (int i = 0; i < cands.Length; ++i)
			cands [i] = i;

		// Five random swaps with the first element give a partial shuffle. The first active man in
		// that order gets a five-second bubble, and false means none is active.
		for (int i = 0; i < 5; ++i) {
			int p = Random.Range (0, cands.Length);
			int t = cands [0];
			cands [0] = cands [p];
			cands [p] = t;
		}

		for (int i = 0; i < cands.Length; i++)
        {
            var man = mans[cands[i]];
			if (man.isActive)
            {
				var bubble = man.CreateBubble();
				StartCoroutine(man.ShowStaticBubble(bubble, 5f));
				return true;
			}
		}

		return false;
	}

	bool ShowBubble()
	{
		var man = mans [0];
		if (man.isActive) {

			var bubble = man.CreateBubble();

			bubble.GetComponentInChildren <PPSpriteButton>().Tap = (b) =>
			{
				// Taps are ignored when there is no city screen or its controls are locked.
				if (!CityScreen.current || CityScreen.current.controlsLocked) 
					return;

				var provider = RegisterProvider.GetRegisterProvider(Player.current.cache.registerType);
				provider.InviteFriends(man);

			};

			StartCoroutine(man.ShowStaticBubble(bubble, 5f));


			return true;
		}
		return false;
	}
}
