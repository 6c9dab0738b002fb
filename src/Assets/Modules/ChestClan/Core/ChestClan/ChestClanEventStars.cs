using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using RalteNex;


namespace BravelandOnline.Core
{
	/// <summary>
	/// Нагрузка за звезды
	/// </summary>
	public class ChestClanEventStars : ChestClanEventBase
	{
		public string icon { get; private set; }

		/// <summary>
		/// Ключик иконки ивента
		/// </summary>
		public const string EventIcon = "star";

		private int[,] _weightSlot;

		private int[][] _numSlot;

		/// <summary>
		/// Кол-во юнитов
		/// </summary>
		private int[][] _amountUnit;

		/// <summary>
		/// Таблица сундуков
		/// </summary>
		private int[] _chestTable;

		/// <summary>
		/// значение контрибуций (Звезд) после ответа на запрос на сервер.
		/// </summary>
		private int _value;

		public ChestClanEventStars(int value, int prevGoldValue)
		{
			this._value = value;
		}

		/// <summary>
		/// Описание асоциации к сундуку
		/// </summary>
		public override ChestClanType chestType
		{
			get { return ChestClanType.Stars; }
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
			// Below the first threshold GetNumChest returns -1, which blocks the chest whatever
			// the base allows.
			get { return this.GetNumChest(this._value) >= 0 && base.availableChest; }
		}

		/// <summary>
		/// Возвратит максимальное значения в таблице сундука
		/// </summary>
		public override int maxChestTableValue
		{
			// This is the last entry and the highest only for an ascending table. It is 0 when
			// there is no table.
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

			// Without a "data" object the event is rejected, even though the base fields were
			// already read.
			var data = obj.Object("data");
			if (data == null)
			{
				return false;
			}

			this.icon = data.String("icon");
			if (!ChestClanEventBase.ReadChest(data, ref this._weightSlot, ref this._numSlot, ref this._amountUnit, ref this._chestTable))
			{
				return false;
			}

			return true;
		}

		public override string GetParticipantsValue(ClansPopupClan.Participant participant)
		{
			// Stars are shown per member, matching the value this event counts.
			return participant != null ? participant.stars.ToString() : "0";
		}

		/// <summary>
		/// Выберет по какому событию клиен+т обратиться к серверу
		/// </summary>
		/// <returns></returns>
		public override IEnumerator ConsumeChest(ValueRef<bool> flag)
		{
			// Already collected: the coroutine ends without calling the server, and flag is left
			// untouched.
			if (Player.current.chestClan.isCollected)
			{
				yield break;
			}
			var numChest = this.GetNumChest(this._value);
			yield return Player.current.hostBehaviour.StartCoroutine(GenerateRemoteChestResult(flag, numChest, this.chestType, this.id));
		}

		/// <summary>
		/// Конфигуратор пратять для сундуков любого типа
		/// </summary>
		/// <param name="popup"></param>
		public override void ConfigurePopup(ClansPopupClan popup)
		{
			popup.iconChest.Play(this.icon);

			this.SetIconEvent(popup.iconTypeChest);
			var numChest = this.GetNumChest(this._value);
			// Tier index -1 shows as chest "1". popup.numChest becomes 0.
			popup.numberChestLabel.text = numChest == -1 ? "1" : (numChest + 1).ToString();
			popup.numChest = numChest + 1;
			// Target is the next threshold, or the last one once every tier is reached. For {10,
			// 30, 60}: stars 12 shows "12/30", stars 90 shows "90/60".
			popup.allStars.text = string.Format("{0}/{1}", this._value, numChest >= this._chestTable.Length - 1 ? this._chestTable[this._chestTable.Length - 1] : this._chestTable[numChest + 1]);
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
			var alert = AlertPopup.Create(RalteNex.Localization.GetMessage("ClansPopupClan.CollectStars") + "\n" + base.GetHelpText(clan));
			alert.UpdateScale(new Vector2(1.1f, 1.1f));
			alert.UpdateOffsetOkButton(new Vector3(0, -20, 0));
			alert.wrapLength = 40;
		}


		/// <summary>
		/// The scan stops at the first threshold above value. It depends on an ascending table. For
		/// {10, 30, 60}: 9 gives -1, 30 gives 1, 100 gives 2.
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
