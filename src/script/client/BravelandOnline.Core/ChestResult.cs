/*
 * Defines the reward base class that chest code builds, applies and logs, plus XP, gold and
 * diamond rewards. Each subclass sets up its own sprite and texts, credits the player in Apply and
 * describes itself as a JSON object in GetLog. GetItemClassName, isEmpty and isAvailable let the
 * random chest skip unusable rewards and collect item classes. Their defaults report a usable
 * reward with no item class.
 */
using LitJson;
using PPTech;
using FTRuntime;
using RalteNex;

namespace BravelandOnline.Core
{
	public abstract class ChestResult
	{
		protected ChestResult() {}
		
		public virtual string GetComment() { return null; }
		public virtual void ConfigureBottomText(PPTextMesh text) {}
		public virtual void ConfigureBottomSprite(PPSprite sprite) {}
		public virtual void SetHelpMessage(PPTextMesh text) { text.text = string.Empty; }
		public abstract void ConfigureSprite(PPSprite sprite, SwfClip clip);
		public abstract void Apply();
		public abstract JValue GetLog();

		/// <summary>
		/// An empty name means GetChestOld adds nothing to its banned list.
		/// </summary>
		public virtual string GetItemClassName() { return string.Empty; }

		/// <summary>
		/// If either check fails (isEmpty true or isAvailable false), GetChestOld drops that reward
		/// kind.
		/// </summary>
		public virtual bool isEmpty
		{
			get { return false; }
		}
		
		public virtual bool isAvailable
		{
			get { return true; }
		}
	}
	
	public class ChestResultXP: ChestResult
	{
		public ChestResultXP(int amount)
		{
			this.amount = amount;
		}
		
		public int amount
		{
			get;
			set;
		}
		
		public override void ConfigureSprite (PPSprite sprite, SwfClip clip)
		{
			// Any UnitSpriteScaler on the sprite is disabled before the sprite switches to the
			// common UI star icon, raised 60 units.
			var  scaler = sprite.GetComponent<UnitSpriteScaler>();
			if (scaler) scaler.enabled = false;
			sprite.ChangeBundle(CommonUI.current.commonUIBundle, "star");
			sprite.offset = new UnityEngine.Vector2(0.0f, 60.0f);
		}
		
		public override void Apply ()
		{
			// Credits the player each time it is called; ChestPrison and GetChestOld call it once
			// per result.
			Player.current.AddXP(amount);
		}
		
		public override JValue GetLog ()
		{
			var  log = new JObject(2)
			{
				{ "type", "xp" },
				{ "xp", amount }
			};
			return log;
		}
		
		public override string GetComment()
		{
			// Shown as a plus sign before the amount, for example +500.
			return "+" + amount;
		}
		
		public override void ConfigureBottomText(PPTextMesh text)
		{
			// The localized text takes the gold color, as a hex string, in its format slot.
			text.text = string.Format(RalteNex.Localization.GetMessage("ChestResult.Exp"), CommonUI.current.goldColor.ToHex());
		}
	}
	
	public class ChestResultGold: ChestResult
	{
		public ChestResultGold(int amount)
		{
			this.amount = amount;
		}
		
		public int amount
		{
			get;
			set;
		}
		
		public override void ConfigureSprite (PPSprite sprite, SwfClip clip)
		{
			var  scaler = sprite.GetComponent<UnitSpriteScaler>();
			if (scaler) scaler.enabled = false;
			sprite.ChangeBundle(CommonUI.current.commonUIBundle, "coin");
			sprite.offset = new UnityEngine.Vector2(0.0f, 60.0f);
		}
		
		public override void Apply ()
		{
			Player.current.AddGold(amount);
		}
		
		public override JValue GetLog ()
		{
			var  log = new JObject(2)
			{
				{ "type", "gold" },
				{ "gold", amount }
			};
			return log;
		}
		
		public override string GetComment()
		{
			return "+" + amount;
		}
		
		public override void ConfigureBottomText(PPTextMesh text)
		{
			text.text = string.Format(RalteNex.Localization.GetMessage("ChestResult.Gold"), CommonUI.current.goldColor.ToHex());
		}
	}
	
	public class ChestResultDiamonds: ChestResult
	{
		public ChestResultDiamonds(int amount, string IDChest)
		{
			this.amount = amount;
            this.IDChest = IDChest;
		}

		public int amount
		{
			get;
			set;
        }
        public string IDChest
        {
            get;
            set;
        }

        public override void ConfigureSprite (PPSprite sprite, SwfClip clip)
		{
			var  scaler = sprite.GetComponent<UnitSpriteScaler>();
			if (scaler) scaler.enabled = false;
			sprite.ChangeBundle(CommonUI.current.commonUIBundle, "diamond");
			sprite.offset = new UnityEngine.Vector2(0.0f, 60.0f);
		}
		
		public override void Apply ()
		{
			// Diamonds are credited with a ChestReward reason and the chest id passed in, which
			// ChestRandom sets to random.
			Player.current.AddDiamonds(amount, "ChestReward", IDChest);
		}
		
		public override JValue GetLog ()
		{
			var  log = new JObject(2)
			{
				{ "type", "diamonds" },
				{ "diamonds", amount }
			};
			return log;
		}
		
		public override string GetComment()
		{
			return "+" + amount;
		}
		
		public override void ConfigureBottomText(PPTextMesh text)
		{
			text.text = string.Format(RalteNex.Localization.GetMessage("ChestResult.Diamonds"), CommonUI.current.diamondsColor.ToHex());
		}
	}
}
