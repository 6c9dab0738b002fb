/*
 * Displays one creature type's losses on the battle-end popup. Start shows the icon and count only
 * if a creature and a non-zero count were set beforehand. Heal switches the icon to a heart and
 * plays the particle if one was attached.
 */
using UnityEngine;

public class BattleEndPopupSlot : MonoBehaviour
{
	public PPOpacityController opacityController;
	public PPSprite unit;
	public TextMesh shadingText;
	public PPSprite icon;
	public CreatureMetadata creature;
	public int count;
	/// <summary>
	/// A cumulative share in 0..1 set by BattleEndPopup; the popup heals this slot once its
	/// animation passes this value.
	/// </summary>
	public float healPosition;
	public GameObject particlePrototype;

	ParticleReference _particle;

	void Start()
	{
		if (creature == null || count == 0) return;

		unit.ChangeBundle(creature.iconSpriteBundle);
		unit.Play(creature.iconSprite);
		shadingText.text = count.ToString();

		if (particlePrototype != null)
		{
			_particle = icon.gameObject.AddComponent<ParticleReference>();
			_particle.reference = particlePrototype;
		}
	}

	public void Heal()
	{
		icon.Play("heart");

		if (_particle != null)
		{
			_particle.Play();
		}
	}
}
