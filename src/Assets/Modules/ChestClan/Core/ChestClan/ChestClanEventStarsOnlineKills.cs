using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline.Core
{
	/// <summary>
	/// НАгрузка за тотак кил
	/// </summary>
	public class ChestClanEventStarsOnlineKills : ChestClanEventBase
	{
		/// <summary>
		/// Максимальное кол-во киллов получающих вознаграждение
		/// </summary>
		private int _maxAmountOnlineKills;

		/// <summary>
		/// За сколько раидоффов даютзвезды.
		/// </summary>
		private int _raidbossStars;

		public string icon { get; private set; }

		public const string EventIcon = "banner_kill_star";

		private int[,] _weightSlot;

		private int[][] _numSlot;

		private int[][] _amountUnit;

		private int[] _chestTable;

		/// <summary>
		/// Контижбюшны клана полученные за звезды
		/// </summary>
		private int _valueStars;

		private int _valueOnlineKills;

		/// <summary>
		/// Only stars drive the tiers. The online kill count is used only in the help text.
		/// </summary>
		public ChestClanEventStarsOnlineKills(int valueStars, int valueOnlineKills, int prevGoldValue)
		{
			this._valueStars = valueStars;
			this._valueOnlineKills = valueOnlineKills;
		}

		/// <summary>
		/// Описание асоциации к сундуку
		/// </summary>
		public override ChestClanType chestType
		{
			get { return ChestClanType.StarsOnlineKills; }
		}

		public override bool AvailableApplyButton
		{
			get { return true; }
		}

		/// <summary>
		/// Доступность получения сундка
		/// </summary>
		public override bool availableChest
		{
			// Availability depends on stars alone. Online kills do not unlock a tier here.
			get { return this.GetNumChest(this._valueStars) >= 0 && base.availableChest; }
		}

		/// <summary>
		/// Возвратит максимальное значения в таблице сундука
		/// </summary>
		public override int maxChestTableValue
		{
			get { return this._chestTable != null && this._chestTable.Length > 0 ? this._chestTable[this._chestTable.Length - 1] : 0; }
		}

		/// <summary>
		/// Скачет на таблицу сундуков и генераторы.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool ReadJson(JObject obj)
		{
			if (!base.ReadJson(obj))
			{
				return false;
			}

			var data = obj.Object("data");
			if (data == null)
			{
				return false;
			}

			this.icon = data.String("icon");
			// No default is passed here, unlike for raidbossStars just below.
			this._maxAmountOnlineKills = data.Int("maxAmountOnlineKills");
			// If the key is absent this falls back to 0, so the help text shows 0.
			this._raidbossStars = data.Int("raidbossStars", 0);
			if (!ChestClanEventBase.ReadChest(data, ref this._weightSlot, ref this._numSlot, ref this._amountUnit, ref this._chestTable))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Выберет по какому событию клиен+т обратиться к серверу
		/// </summary>
		/// <returns></returns>
		public override IEnumerator ConsumeChest(ValueRef<bool> flag)
		{
			if (Player.current.chestClan.isCollected)
			{
				yield break;
			}
			// The tier comes from _valueStars, as in availableChest and ConfigurePopup, so all
			// three agree.
			var numChest = this.GetNumChest(this._valueStars);
			yield return Player.current.hostBehaviour.StartCoroutine(GenerateRemoteChestResult(flag, numChest, this.chestType, this.id));
		}

		public override string GetParticipantsValue(ClansPopupClan.Participant participant)
		{
			return participant != null ? participant.stars.ToString() : "0";
		}

		/// <summary>
		/// Конфигуратор пратять для сундуков любого типа
		/// </summary>
		/// <param name="popup"></param>
		public override void ConfigurePopup(ClansPopupClan popup)
		{
			popup.iconChest.Play(this.icon);

			this.SetIconEvent(popup.iconTypeChest);
			var numChest = this.GetNumChest(this._valueStars);
			popup.numberChestLabel.text = numChest == -1 ? "1" : (numChest + 1).ToString();
			popup.numChest = numChest + 1;
			// The numerator is stars, not kills. With {10, 30, 60} and 35 stars it shows "35/60".
			popup.allStars.text = string.Format("{0}/{1}", this._valueStars, numChest >= this._chestTable.Length - 1 ? this._chestTable[this._chestTable.Length - 1] : this._chestTable[numChest + 1]);
		}

		/// <summary>
		/// Иконка события
		/// </summary>
		/// <param name="sprite"></param>
		public override void SetIconEvent(PPSprite sprite)
		{
			sprite.Play(EventIcon);
		}

		/// <summary>
		/// Помогите кнопка
		/// </summary>
		/// <param name="clan"></param>
		public override void HelpButtonTap(ClansPopupClan.Clan clan)
		{
			// The kill count is capped at the maximum that earns a reward. With a max of 5 and 8
			// kills it shows "5/5".
			var alert = AlertPopup.Create(RalteNex.Localization.GetMessage("ClansPopupClan.CollectStars") + "\n" + string.Format(RalteNex.Localization.GetMessage("ChestClanEventStarsOnlineKills.Desc"), Player.current.cache.vars.medalsToUnlock) + "\n" + string.Format(RalteNex.Localization.GetMessage("ChestClanEventStarsOnlineKills.Desc1"), Mathf.Min(_maxAmountOnlineKills, this._valueOnlineKills), this._maxAmountOnlineKills) + "\n" + string.Format(RalteNex.Localization.GetMessage("ChestClanEventStarsOnlineKills.Desc2"), this._raidbossStars) + "\n" + base.GetHelpText(clan));
			// The taller popup, lower OK button and wider wrap make room for the four extra lines
			// of help text.
			alert.UpdateScale(new Vector2(1.5f, 1.6f));
			alert.UpdateOffsetOkButton(new Vector3(0, -60, 0));
			alert.wrapLength = 50;
		}

		/// <summary>
		/// Returns the highest index whose threshold value reaches, or -1 if none does. Assumes
		/// ascending order. For {10, 30, 60}: 29 gives 0.
		/// </summary>
		private int GetNumChest(int value)
		{
			for (var i = 0; i < this._chestTable.Length; i++)
			{
				if (this._chestTable[i] > value)
				{
					return i - 1;
				}
			}

			return this._chestTable.Length - 1;
		}
	}
}
