/*
 * Base for timed offers tied to one creature. ReadData looks up the creature by class name and
 * rejects the offer if the creature is not found or the player cannot have it. WriteJson saves
 * that class name, and CreateSlot builds an offer bar slot showing the creature's icon, or a chest
 * when no icon is found.
 */
using UnityEngine;
using LitJson;

namespace BravelandOnline.Core
{
	public abstract class CreatureOfferBase : TimeOffer
	{
		/// <summary>
		/// Searched in array order; the first bundle holding the creature's icon animation supplies
		/// the sprite.
		/// </summary>
		public static readonly string[] UnitIconBundles = new[]
		{
			"WorldMapObjs1", "WorldMapObjs2", "WorldMapObjs3"
		};

		public CreatureMetadata creature { get; private set; }

		protected CreatureOfferBase() { }

		public override OfferBarSlot CreateSlot()
		{
			var r = Resources.Load<OfferBarSlot>("Prefabs/Offers/DefaultSlot");
			r = UnityEngine.Object.Instantiate(r);
			SetSlotIcon(r.icon);
			return r;
		}

		public override void WriteJson(JObject obj)
		{
			base.WriteJson(obj);
			// Assumes creature was set by a successful ReadData.
			obj["creature"] = creature.className;
		}

		private void SetSlotIcon(PPSprite sprite)
		{
			var iconName = creature.iconSprite;
			if (!string.IsNullOrEmpty(iconName))
			{
				for (int i = 0; i < UnitIconBundles.Length; i++)
				{
					var name = UnitIconBundles[i];
					var b = PPSpriteBundle.Load(name);
					// A bundle that fails to load is skipped and the search moves on.
					if (!b)
						continue;

					PPSpriteAnimation anim;
					if (b.FindAnimation(iconName, out anim))
					{
						sprite.ChangeBundle(b, iconName);
						sprite.transform.Translate(new Vector2(0f, -27f));
						sprite.GetComponent<UnitSpriteScaler>().enabled = true;
						return;
					}
				}
			}

			sprite.Play("chest");
		}

		protected virtual bool ReadData(JObject data)
		{
			if (data == null)
				return false;

			var className = data.String("creature");
			creature = CreatureMetadata.Find(className);
			if (!creature || !creature.CheckAvailableForPlayer())
				return false;

			return true;
		}

		public override void Present()
		{
			base.Present();
		}
	}
}
