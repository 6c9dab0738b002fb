/*
 * Shows the current player's rating in a HUD bar, hidden until the player reaches level 6, has a
 * non-empty name and has a registration type other than None. It refreshes on remote status and
 * level changes and slides its container sideways whenever visibility flips.
 */
using System;
using LitJson;
using PPTech;
using UnityEngine;
using BravelandOnline.Core;
using Random = UnityEngine.Random;
using Debug = UnityEngine.Debug;

namespace BravelandOnline
{
	public class PlayerRatingBar : MonoBehaviour
	{
		public PPOpacityController opacityController;
		public TextMesh amountText;
		public Transform container;

		private bool _shifted;

		private void Start()
		{
			HandleRatingChanged(Player.current);
		}

		private void OnEnable()
		{
			Player.current.onRemoteStatusChanged.AddListener(HandleRatingChanged);
			Player.current.onLevelChanged.AddListener(HandleRatingChanged);
		}

		private void OnDisable()
		{
			Player.current.onLevelChanged.RemoveListener(HandleRatingChanged);
			Player.current.onRemoteStatusChanged.RemoveListener(HandleRatingChanged);
		}

		private void HandleRatingChanged(Player p)
		{
			amountText.text = p.cache.rating.ToString();

			// A hidden bar slides 60 units right and slides back 60 left when shown. _shifted
			// starts false, so the container moves only when the state changes and repeated events
			// never stack offsets.
			bool shifted = p.level < 6 || String.IsNullOrEmpty(p.cache.name) || p.cache.registerType == RegisterType.None;
			opacityController.opacity = shifted ? 0 : 1;

			if (shifted != _shifted)
			{
				_shifted = shifted;
				
				if (container)
					container.Translate(new Vector3(shifted ? 60 : -60, 0, 0), Space.World);
			}
		}
	}
}
