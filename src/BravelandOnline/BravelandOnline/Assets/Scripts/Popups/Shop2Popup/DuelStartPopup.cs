/*
 * A pre-duel army picker that shows one of ten presets as five unit slots, with arrows to switch
 * pages. Each page change writes Player.current.currentPreset and rebuilds the slot objects from
 * the player's picked units, caching creatures and slot components per page. The start button runs
 * its checks and then closes the popup and invokes onStart. An onUnitsPickedChanged listener
 * refreshes the page and is removed in OnDestroy.
 */
using RalteNex;
using System;
using UnityEngine;
using BravelandOnline.Core;

namespace BravelandOnline
{
	public class DuelStartPopup : Popup 
	{
		public ArmySelectUnit unitPrototype;
		public Transform unitContainer;
		public Shop2Popup shopPopupPrototype;
		public PPTextMesh presetPage;
		public PPButtonBase closeButton;
		public PPSpriteButton rightArrow;
		public PPSpriteButton leftArrow;
		public PPSpriteButton startButton;
		public PPSpriteButton trimLeadership;
		public PPOpacityController trimOpacity;
		public GameObject trimLeadershipObject;
		public GameObject trimLeadershipCommentObject;

		/// <summary>
		/// These fields are not saved with the prefab. hideTrim is read in OnConfigure and the
		/// others when start is tapped. onStart is invoked without a null check.
		/// </summary>
		[NonSerialized] public Action onStart;
		[NonSerialized] public bool hideTrim;
		[NonSerialized] public bool needFullArmy;
		[NonSerialized] public int leadership;
		protected ArmySelectUnit[][] _units;
		private CreatureMetadata[][] _creatureSet;
		protected int _currentPage;
		
		protected override void OnConfigure()
		{
			transform.localPosition = new Vector3(transform.localPosition.x, -37f, transform.localPosition.z);
			presetPage.opacity = 1;
			_currentPage = Player.current.currentPreset;
			presetPage.text = (_currentPage + 1).ToString(); 
			// Ten presets, pages 0–9, each with five slots.
			_units = new ArmySelectUnit[10][];
			_creatureSet = new CreatureMetadata[10][];
			for (int i = 0; i < _creatureSet.Length; ++i)
			{
				_creatureSet[i] = new CreatureMetadata[5];
				_units[i] = new ArmySelectUnit[5];
			}
			
			leftArrow.Tap = b => {
				// The post-decrement makes the label show the old index, which equals the new page
				// + 1. For example, page 3 becomes page 2 and the label reads "3".
				presetPage.text = _currentPage == 0 ? "1" : (_currentPage--).ToString(); 
				PreparePresetPage();
			};
			
			rightArrow.Tap = b => {
				// On page 9 the label stays "10". Otherwise the page is incremented and shown as
				// page + 1.
				presetPage.text = _currentPage == 9 ? (10).ToString() : (++_currentPage + 1).ToString();
				PreparePresetPage();
			};

			// Checks run in this order: empty preset, full army when needFullArmy is set,
			// CheckArmyStars, then leadership. When total leadership is below the leadership
			// field, onStart runs only after the player confirms the prompt.
			startButton.Tap = b =>
			{
				if (EmptyPreset())
				{
					AlertPopup.Create(Localization.GetMessage("ArmySelectPopup.EmptyPreset"));
					return;
				}
				if (needFullArmy && !CheckFullArmy())
				{
					AlertPopup.Create(string.Format(Localization.GetMessage("DuelStartPopup.FullSquad"), Player.current.cache.vars.fullArmyAmount));
					return;
				}
				if (!CheckArmyStars())
				{
					AlertPopup.Create(Localization.GetMessage("DuelStartPopup.NineStars"));
					return;
				}
				else if (TotalLeadership() < leadership)
				    PromptPopup.Create(Localization.GetMessage("DuelStartPopup.LowArmy")).onResult = (PromptPopup p) => 
            			{
            				if (p.result == PromptPopupResult.Yes)
            				{
            					Close();
								onStart();
            				}
            			};
            	    else
            	    {
            	        Close();
						onStart();
					}
			};
			
			PreparePresetPage();

			closeButton.Tap = OnCloseTap;

			// The trim sprite is fully visible when pvpTrimLeadership is on. With hideTrim the
			// toggle is faded out, the start button is moved, and no tap handler is attached.
			if (trimLeadership)
			{
				trimLeadership.GetComponent<PPSprite>().opacity = Player.current.duelSettings.pvpTrimLeadership? 1.0f: 0.0f;
				if (hideTrim)
				{
					trimOpacity.opacity = 0;
					startButton.transform.localPosition = new Vector3(0f, -107f, -1f);
				}
				else
					trimLeadership.Tap = OnTrimLeadershipTap;
			}

			Player.current.onUnitsPickedChanged.AddListener(OnUnitsPickedChanged);
		}

		protected override void OnDestroy()
		{
			Player.current.onUnitsPickedChanged.RemoveListener(OnUnitsPickedChanged);
			base.OnDestroy();
		}

		protected virtual void OnUnitsPickedChanged(Player player)
		{
			presetPage.text = (Player.current.currentPreset + 1).ToString(); 
			_currentPage = Player.current.currentPreset;
			PreparePresetPage();
		}
		/// <summary>
		/// The base version accepts any army. Subclasses can override it to add restrictions.
		/// </summary>
		protected virtual bool CheckArmyStars()
		{
			return true;
		}
		
		private void OnTrimLeadershipTap(PPButtonBase obj)
		{
			var t = obj.GetComponent<PPSprite>();
			Player.current.duelSettings.pvpTrimLeadership = !Player.current.duelSettings.pvpTrimLeadership;
			t.opacity = Player.current.duelSettings.pvpTrimLeadership ? 1.0f : 0.0f;
		}
		
		private void PreparePresetPage()
		{
			// The left arrow is enabled above page 0 and the right arrow below page 8.
			leftArrow.IsEnabled = _currentPage > 0;
			rightArrow.IsEnabled = _currentPage < 8;
			Player.current.currentPreset = _currentPage;

			// Unity destroys objects at the end of the frame, so the old slot children still exist
			// while the new ones are added.
			foreach (Transform t in unitContainer.transform)
			{
				Destroy(t.gameObject);
			}
			int number = 0;
			// With 5 slots, top = 2 and the loop yields offset = [2,1,3,0,4]. Slot 0 sits in the
			// centre (x -35) and later slots alternate outward, with slot 3 at x -233 and slot 4
			// at x 163.
			int[] offset = new int[5];

			int top = offset.Length / 2;
			int c = -1;

			offset[0] = top;

			for (int start = 1; start < offset.Length; ++start)
			{
				offset[start] = top + c;
				c *= -1;
				if (start % 2 == 0 && start > 1)
					c--;

			}
			// Each unit is wrapped in a holder GameObject named by its index. The holder is placed
			// in the container, and the unit sits at the holder's origin with unit scale.
			for (int i = 0; i < 5; ++i)
			{
				ArmySelectUnit unit = Instantiate(unitPrototype);
				GameObject obj = new GameObject(i.ToString());
				unit.transform.parent = obj.transform;
				obj.transform.parent = unitContainer;
				obj.transform.localPosition = new Vector3(-233 + offset[number++] * 99, -141, -1f);
				Transform tr = unit.transform;
				tr.parent = obj.transform;
				tr.localPosition = Vector3.zero;
				tr.localScale = Vector3.one;
				_units[_currentPage][i] = unit;
				unit.opacityController.opacityController = opacityController;
				unit.Set(null);
				unit.selected = OnSelectUnit;
			}
			
			// A null picked unit or an unknown creature name leaves an empty slot whose tap opens
			// the shop popup.
			for (int i = 0; i < 5; ++i)
			{
				PlayerUnitData data = Player.current.GetPickedUnit(i);
				_creatureSet[_currentPage][i] = data != null ? CreatureMetadata.Find(data.name) : null;
				_units[_currentPage][i].Set(_creatureSet[_currentPage][i]);
				_units[_currentPage][i].opacityController.opacity = 1.0f;
				_units[_currentPage][i].starSprite.opacity = 0;
				_units[_currentPage][i].starLabel.opacity = 0;
				
				CreatureMetadata creature;
				if (data == null || (creature = CreatureMetadata.Find(data.name)) == null)
				{
					_units[_currentPage][i].shadeSprite.opacity = 0;
					_units[_currentPage][i].button.Tap = b =>
					{
						Popup.Spawn(shopPopupPrototype);
					};
				}
				else
				{
					// state comes from the reserve lookup and feeds both the morale penalty on the
					// maximum and the amount shown.
					int state;
					PlayerUnitData reserveData = Player.current.GetPickedUnit(i, out state, -1);
					int maxCreatures = CreatureMetadata.ApplyMoralePenalty(creature.GetMaxCreatures(), state);
					string labelColor = CommonUI.current.negativeLightColor.ToHex();
					_units[_currentPage][i].countLabel.transform.localPosition = new Vector3(0f, 0f, -1f);
					_units[_currentPage][i].count = data.GetAmount(state);
					// When the reserve holds the same creature and the morale penalty entry (state
					// offset by 4) is negative, the label reads "count/max", with count in orange
					// while it is below max. Otherwise the creature's own label is used.
					if (reserveData != null && reserveData.name == creature.className && CreatureMetadata.MoraleAmountPenalty[state + 4] < 0f)
						_units[_currentPage][i].countLabel.text = string.Format("<color=#{0}>{1}</color><color=#{3}>/{2}</color>", data.GetAmount(state) < maxCreatures ? "ff9955" : labelColor, data.GetAmount(state), maxCreatures, labelColor);
					else
						_units[_currentPage][i].countLabel.text = creature.GetAmountLabel(data.GetAmount(state), "#55d400", "#ff9955");
				}
			}
		}
		
		/// <summary>
		/// Closing is refused for an empty preset, and it is ignored while isReady is false.
		/// </summary>
		private void OnCloseTap(PPButtonBase b)
		{
			if (EmptyPreset())
			{
				AlertPopup.Create(Localization.GetMessage("ArmySelectPopup.EmptyPreset"));
				return;
			}
			if (!isReady)
				return;
			Close();
		}
		
		private void OnSelectUnit(ArmySelectUnit unit)
		{
			Popup.Spawn(shopPopupPrototype);
		}
		
		/// <summary>
		/// Relies on CreatureMetadata's bool conversion to detect a filled slot on the current
		/// page.
		/// </summary>
		private bool EmptyPreset()
		{
			for (int i = 0; i < 5; ++i)
			{
				if (_creatureSet[_currentPage][i])
					return false;
			}
			return true;
		}
		
		private bool CheckFullArmy()
		{
			int sum = 0;
			for (int i = 0; i < 5; ++i)
			{
				if (_creatureSet[_currentPage][i])
					++sum;
			}
			return sum >= Player.current.cache.vars.fullArmyAmount;
		}
		
		/// <summary>
		/// Sums creature leadership × unit count. For example, leadership 5 × 10 plus 3 × 20 gives
		/// 110.
		/// </summary>
		private int TotalLeadership()
		{
			int result = 0;
			for (int i = 0; i < 5; ++i)
			{
				CreatureMetadata c = _creatureSet[_currentPage][i];
				ArmySelectUnit u = _units[_currentPage][i];
				if (c != null && u != null)
					result += c.leadership * u.count;
			}
			return result;
		}
	}
}
