/*
 * Builds a chat picker popup with one button for each PvpBattleConfiguration.ChatMessages entry,
 * sorted by the entry's first character. Entries starting with '!' become emoticon buttons laid
 * out in a horizontal row. Entries starting with '#' get a button only in raid boss battles, and
 * that button opens customMessagePopupPrototype. All other entries become localized text buttons
 * stacked downward in a column. Tapping a text or emoticon button passes the entry's array index
 * to onPick and closes the popup.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
	public class PvpChatPopup : Popup
	{
		[SerializeField]
		private PPButtonBase _closeButton;

		[SerializeField]
		private Transform _buttonsContainer;

		[SerializeField]
		private float _buttonsSpacing;

		[SerializeField]
		private float _emoticonsSpacing;

		[SerializeField]
		private PPButtonBase _buttonPrototype;

		[SerializeField]
		private PPButtonBase _emoticonButtonPrototype;

		public CustomMessagePopup customMessagePopupPrototype;

		public Action<int> onPick
		{
			get;
			set;
		}

		/// <summary>
		/// Replaces the serialized _buttonsSpacing in raid boss battles.
		/// </summary>
		private const float RaidbossBattleButtonSpacing = 68f;
		
		protected override void OnConfigure ()
		{
			base.OnConfigure ();
			Vector3 normalTransform = Vector3.zero;
			if(SingletonBehaviour<BattleScene>.current != null && SingletonBehaviour<BattleScene>.current.isRaidbossBattle)
			{
				_buttonsSpacing = RaidbossBattleButtonSpacing;
				// The column's starting height scales with the count of non-emoticon entries,
				// including '#' entries; with spacing 68 and 5 such entries, y = 0.282*68*4 =
				// 76.704.
				normalTransform.y = 0.282f * _buttonsSpacing * (GetNormalMessagesNum() - 1);
			}
			else
			{
				normalTransform.y = 0.282f * _buttonsSpacing * (GetNormalMessagesNum() - 2);
			}
			
			Vector3 emoticonTransform = Vector3.zero;
			emoticonTransform.y = 205;
			// Buttons step left by the spacing from 0.5*spacing*(count-1), so the row is centred
			// on zero: with 3 emoticons and spacing 100, x is 100, 0, then -100.
			emoticonTransform.x = 0.5f * _emoticonsSpacing * 
				(PvpBattleConfiguration.ChatMessages.Length - GetNormalMessagesNum() - 1);
			for (int i = 0; i < PvpBattleConfiguration.ChatMessages.Length; i++)
			{
				string messageSpecifier = PvpBattleConfiguration.ChatMessages[i];
				PPButtonBase button = null;
				if (IsCustomMessage(messageSpecifier))
				{
					if(SingletonBehaviour<BattleScene>.current != null && SingletonBehaviour<BattleScene>.current.isRaidbossBattle)
					{
						button = Instantiate<PPButtonBase>(_buttonPrototype, _buttonsContainer);
						button.gameObject.SetActive(true);
						button.transform.Find("Text").GetComponent<PPTextMesh>()
							.SetLocalizedText("BattlePhrases.CustomMessage.Text", 0, false);
						button.transform.localPosition = normalTransform;
						normalTransform.y -= _buttonsSpacing;
						button.Index = i;
							
						// Plain assignment plus the exclusion check below means this button never
						// calls onPick.
						button.Tap = (PPButtonBase b) =>
						{
							Close();
							Spawn(customMessagePopupPrototype);
						};
					}
				}
				else if (IsEmoticonMessage(messageSpecifier))
				{
					button = Instantiate<PPButtonBase>(_emoticonButtonPrototype, _buttonsContainer);
					button.gameObject.SetActive(true);
					PvPChatPopupEmoticonButton chatEmoji = button.GetComponent<PvPChatPopupEmoticonButton>();
					// Without the component, the button keeps the prototype's position and the row
					// does not advance.
					if (chatEmoji != null)
					{
						chatEmoji.SetEmoticonAnim(messageSpecifier);
						button.transform.localPosition = emoticonTransform;
						emoticonTransform.x -= _emoticonsSpacing;
					}
				}
				else
				{
					button = Instantiate<PPButtonBase>(_buttonPrototype, _buttonsContainer);
					button.gameObject.SetActive(true);
					button.transform.Find("Text").GetComponent<PPTextMesh>()
						.SetLocalizedText("BattlePhrases." + PvpBattleConfiguration.ChatMessages[i] + ".Text", 0, false);
					button.transform.localPosition = normalTransform;
					normalTransform.y -= _buttonsSpacing;
				}

				if (button != null && !IsCustomMessage(messageSpecifier))
				{
					// Index is the position in ChatMessages, so onPick receives indices into the
					// full array, counting entries that got no button.
					button.Index = i;
					button.Tap += (PPButtonBase b) =>
					{
						// Taps are ignored once _isDone is set.
						if(_isDone)
							return;
						if (onPick != null)
							onPick(b.Index);
						Close();
					};
				}
			}
		}

		private int GetNormalMessagesNum()
		{
			int result = 0;
			for (int i = 0; i < PvpBattleConfiguration.ChatMessages.Length; i++)
			{
				if(IsEmoticonMessage(PvpBattleConfiguration.ChatMessages[i]))
					continue;
				result++;
			}
			return result;
		}

		private bool IsEmoticonMessage(string message)
		{
			// Only the first character decides the category.
			if (message[0] == '!')
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		private bool IsCustomMessage(string message)
		{
			return (message[0] == '#');
		}

		protected override void OnOpen ()
		{
			base.OnOpen ();
			// Assigning rather than adding replaces any earlier tap handler on the close button.
			_closeButton.Tap = CloseHandler;
		}
	}
}
