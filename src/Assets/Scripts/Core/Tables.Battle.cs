using UnityEngine;

namespace BravelandOnline.Core
{
	public static partial class Tables
	{
		public partial class FactionInfo
		{
			// The faction's own effects on every stack of its army: the builders on the prefab Factions/<faction>.
			public void InitializeCreature(CreatureStack stack)
			{
				var prefab = Resources.Load<GameObject>("Factions/" + Id);
				if (!prefab)
					return;
				foreach (var builder in prefab.GetComponents<CreatureStackEffectBuilder>())
					stack.AddEffectToList(builder.CreateEffect());
			}
		}
	}
}
