/*
 * Base for node events that stay locked until a UTC unlock time stored under "unlockTime" in the
 * event config. Fire runs the subclass's FireUnlocked when that time has passed. Otherwise it
 * shows a cooldown popup, and the battle can still start from there if the lock has expired
 * meanwhile. A timer coroutine, restarted by SetActive and Configure, waits for the unlock time
 * and then refreshes the node and icons. The icons show the coin sprite while open and the clock
 * while closed.
 */
using System;
using System.Collections;
using LitJson;
using UnityEngine;

namespace BravelandOnline
{
	public abstract class CooldownEvent : NodeEvent
	{
		private DateTime? _unlockTimeUtc;
		public virtual DateTime unlockTimeUtc
		{
			// Read from the config once and cached; the setter keeps the cache and the config in
			// step.
			get { return (_unlockTimeUtc ?? (_unlockTimeUtc = config.DateTimeUtc("unlockTime"))).Value; }
			set
			{
				_unlockTimeUtc = value;
				// MinValue removes the key, which makes isUnlocked true.
				if (value == DateTime.MinValue)
				{
					if (config != null)
					{
						config.Remove("unlockTime");
					}
				}
				else
				{
					configW["unlockTime"] = value;
				}

				node.Refresh();
			}
		}

		public bool isUnlocked
		{
			get { return DateTime.UtcNow >= unlockTimeUtc; }
		}

		protected DungeonIcons icons;

		protected IEnumerator _refreshCoroutine;

		public virtual string coinSprite
		{
			get { return string.Empty; }
		}

		protected override void Awake()
		{
			base.Awake();
			
			// The assignment doubles as a Unity null check, so the icons are parented only if
			// instantiation produced an object.
			if (icons = Instantiate(WorldMap.current.dungeonIconsPrototype))
			{
				icons.transform.parent = transform;
			}
		}

		protected override void Start()
		{
			base.Start();
			
			if (icons)
			{
				icons.SetCoins(coinSprite);
				Vector3 p = node.transform.position;
				p.z = WorldMap.current.view.GetZForY(p.y);
				icons.transform.position = p;
			}
		}

		public override void SetActive(bool active)
		{
			base.SetActive(active);
			
			UpdateIconsOpacity();
			// Stops any earlier timer so that only one refresh coroutine runs at a time.
			if (_refreshCoroutine != null) StopCoroutine(_refreshCoroutine);
			StartCoroutine(_refreshCoroutine = RefreshAfterCooldown());
		}

		public override void Configure(JObject config)
		{
			base.Configure(config);
			if (_refreshCoroutine != null) StopCoroutine(_refreshCoroutine);
			StartCoroutine(_refreshCoroutine = RefreshAfterCooldown());
		}

		public override IEnumerator Fire()
		{
			return !isUnlocked ? ShowUnlockPopup() : FireUnlocked();
		}

		protected abstract IEnumerator FireUnlocked();

		public abstract string FillCooldownLog(JObject log);

		private IEnumerator ShowUnlockPopup()
		{
			var popup = (NodeEventCooldownPopup) Popup.Spawn(AdventureWorldMap.current.nodeEventCooldownPrototype);
			popup.node = this;
			ConfigureUnlockPopup(popup);
			
			bool startBattle = false;
			
			while (popup)
			{
				// ORs the flag into a local on each frame so the choice survives after the popup
				// is destroyed.
				startBattle |= popup.startBattle;
				yield return null;
			}

			// The unlock is checked again because the popup may start a battle before the cooldown
			// has ended.
			if (startBattle && isUnlocked)
			{
				var coroutine = FireUnlocked();
				if (coroutine != null)
				{
					// Runs FireUnlocked inline, so callers of Fire wait for the whole battle flow.
					while (coroutine.MoveNext())
						yield return coroutine.Current;
				}
			}
			else
			{
				node.map.StepBack();
			}
		}

		public virtual void UnlockCooldown()
		{
			unlockTimeUtc = DateTime.MinValue;
		}

		protected virtual void ConfigureUnlockPopup(NodeEventCooldownPopup popup)
		{
		}

		protected virtual bool isIconVisible()
		{
			return node.isActive && isVisible;
		}

		protected IEnumerator RefreshAfterCooldown()
		{
			DateTime now = DateTime.UtcNow;
			if (unlockTimeUtc > now)
			{
				// For example, an unlock time 90 seconds ahead waits 90 seconds, then refreshes; a
				// time already passed refreshes nothing.
				yield return new WaitForSeconds((float) (unlockTimeUtc - now).TotalSeconds);
				node.Refresh();
				UpdateIconsOpacity();
			}

			_refreshCoroutine = null;
		}

		protected void UpdateIconsOpacity()
		{
			if (icons)
			{
				float show = 0;
				float hide = 0;
				
				if (isIconVisible())
				{
					// The clock shows when the event is locked or closed on the local weekday; a
					// hidden event fades both sprites out.
					bool closedTime = !isUnlocked || !isOpen(DateTime.Now.DayOfWeek);
					show = closedTime ? 0 : 1;
					hide = closedTime ? 1 : 0;
				}

				icons.TweenOpacity(icons.coinSprite, show);
				icons.TweenOpacity(icons.clockSprite, hide);
			}
		}

		protected virtual bool isOpen(DayOfWeek day)
		{
			return true;
		}
	}
}
