/*
 * Plays a reveal animation after an amulet is crafted. OnConfigure shows the craft-level icon and
 * loads the result icon into imageCraft at zero opacity. OnAppear spawns particles and starts
 * CraftCoroutine, which waits timePaticle seconds and then runs Crafting. Crafting stops the
 * particles, waits for them to die, fades the image and description out, swaps in the result title
 * and icon, and fades them back in. _craftCoroutine stays non-null until that reveal ends, and
 * OnCloseTap uses it together with _waiting to decide whether a tap closes the popup, is ignored,
 * or skips the wait.
 */
using System.Collections;
using BravelandOnline.Core;
using UnityEngine;
using PPTech;
using RalteNex;

public class CraftAmuletInfoPopup : InfoPopup {
	public PPSprite imageCraft;
	public ParticleSystem particlePrototype;

	[System.NonSerialized]
	public Item item;
	[System.NonSerialized]
	public int itemLevelCraft;
	[System.NonSerialized]
	public int itemLevelResult;

	IEnumerator _craftCoroutine;
	bool _waiting;
	ParticleSystem _particle;

	public float timePaticle = 1.5f;

	protected override void OnConfigure () {
		title = Localization.GetMessage("CraftAmuletInfoPopup.CreateRandAmulet");
		_title.textMesh.characterSize = 8;
		description = Localization.GetMessage("CraftAmuletInfoPopup.CreateAmulet");
		iconSpriteBundle = item.iconBundle;

		// Keeps the index inside allAmuletKind. With 5 kinds, a craft level of 7 becomes 4 and -1
		// becomes 0.
		itemLevelCraft = Mathf.Clamp(itemLevelCraft, 0, BravelandOnline.Core.Tables.allAmuletKind.Length - 1);
		iconSprite = Tables.allAmuletKind[itemLevelCraft].ToString();

		_waiting = false;
		// The result icon is only ever shown through imageCraft when the craft and result levels
		// are equal; see OpacityAnimation.
		imageCraft.ChangeBundle(item.iconBundle, item.GetIconSprite(null, itemLevelResult));
		imageCraft.opacity = 0;

		base.OnConfigure();

		_okButton.Tap = OnCloseTap;
	}

	protected override void OnAppear() {
		base.OnAppear();

		_particle = (ParticleSystem)Instantiate(particlePrototype);
		_particle.transform.AttachTo(_image.transform, new Vector3(5, -2, -1));

		StartCoroutine(_craftCoroutine = CraftCoroutine());
	}

	protected override void OnDestroy() {
		if (_craftCoroutine != null) {
			StopCoroutine(_craftCoroutine);
		}
		if (_particle != null) {
			Destroy(_particle);
		}
		base.OnDestroy();
	}

	IEnumerator CraftCoroutine() {
		yield return new WaitForSeconds(timePaticle);
		yield return Crafting();
	}

	IEnumerator Crafting() {
		_waiting = true;
		if (_particle) {
			_particle.Stop();
		}
		while (_particle && _particle.IsAlive()) {
			yield return null;
		}

		yield return OpacityAnimation(true, itemLevelCraft == itemLevelResult);

		string prefix = itemLevelResult > itemLevelCraft ? Localization.GetMessage("CraftAmuletInfoPopup.Hooray") : string.Empty;
		_description.text = PPText.Wrap(string.Format(Localization.GetMessage("CraftAmuletInfoPopup.YouCreate"), item.GetTitle(null, itemLevelResult), prefix), 25);
		_image.Play(item.GetIconSprite(null, itemLevelResult));

		yield return OpacityAnimation(false, itemLevelCraft == itemLevelResult);
		_craftCoroutine = null;
	}

	/// <summary>
	/// endOpacity is 1 minus the current image opacity, so each call toggles between 0 and 1 over
	/// 0.5 s. In the first call, the image goes from 1 to 0. When the levels are equal, imageCraft
	/// crosses from 0 to 1 at the same time. In the second call, the image stays at 0 when the
	/// levels are equal; otherwise it fades back from 0 to 1. The description fades along with it
	/// in both calls.
	/// </summary>
	IEnumerator OpacityAnimation(bool first, bool customAnimation) {
		var startOpacity = _image.opacity;
		var endOpacity = 1 - _image.opacity;

		float time = 0.5f;
		float currTime = 0;

		while (currTime < time) {
			var curOpacity = Mathf.Lerp(startOpacity, endOpacity, currTime / time);
			if (first || !customAnimation) {
				_image.opacity = curOpacity;
			}

			if (first && customAnimation) {
				imageCraft.opacity = Mathf.Lerp(endOpacity, startOpacity, currTime / time);
			}

			_description.opacity = curOpacity;

			yield return null;
			currTime += Time.deltaTime;
		}

		if (first || !customAnimation) {
			_image.opacity = endOpacity;
		}

		if (first && customAnimation) {
			imageCraft.opacity = startOpacity;
		}

		_description.opacity = endOpacity;
	}

	private void OnCloseTap(PPButtonBase button) {
		if (_craftCoroutine == null) {
			Close();
			return;
		}
		// Crafting sets _waiting at its start, so only a tap during the initial particle wait
		// skips ahead. Taps made during the reveal are ignored.
		if(_waiting) {
			return;
		}

		StopCoroutine(_craftCoroutine);
		StartCoroutine(_craftCoroutine = Crafting());
	}
}
