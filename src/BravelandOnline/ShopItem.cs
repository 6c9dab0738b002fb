/*
 * Base for items sold through ShopPopup. Every member has an overridable default except GetLog,
 * which each subclass must supply for purchase logging. The defaults describe an unlimited,
 * buyable item costing 1 with no hint, no comment and no purchase coroutine; ShopPopupItemSlot
 * checks Buy and ShowHint for null before running them.
 */
using System.Collections;
using LitJson;

namespace BravelandOnline
{
    public abstract class ShopItem
    {
        /// <summary>
        /// The slot treats any nonzero amount, int.MaxValue included, as in stock. It shows a
        /// number only when hasAmountLabel is true and the amount is 0 or more.
        /// </summary>
        public virtual int amount
        {
            get { return int.MaxValue; }
        }

        public virtual bool isAvailable
        {
            get { return true; }
        }

        public virtual bool isSoldOut
        {
            get { return false; }
        }

        public virtual bool hasAmountLabel
        {
            get { return false; }
        }

        public abstract JValue GetLog();

        public virtual void Activate()
        {
        }

        public virtual void DecreaseAmount(int value)
        {
        }

        public virtual ShopItemIconInfo GetIcon()
        {
            return new ShopItemIconInfo
            {
                scale = 1f,
                position = ShopItemIconPosition.Center
            };
        }

        public virtual string GetComment()
        {
            return null;
        }

        /**
         * 0 for free
         * Positive value for gold
         */
        public virtual int GetCost()
        {
            // ShopPopupItemSlot allows buying only when the player's gold is at least this value,
            // and it shows the free label for any value of 0 or below.
            return 1;
        }

        public virtual bool CanBeBought()
        {
            return true;
        }

        public virtual IEnumerator Buy()
        {
            return null;
        }

        public virtual bool HasHint()
        {
            return false;
        }

        public virtual IEnumerator ShowHint()
        {
            return null;
        }
    }
}
