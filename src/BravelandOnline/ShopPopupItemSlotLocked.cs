/*
 * Locked slot whose empty Refresh and Start skip all item drawing and buy setup.
 */
namespace BravelandOnline
{
    public class ShopPopupItemSlotLocked : ShopPopupItemSlot
    {
        public override void Refresh()
        {
        }

        private void Start()
        {
        }
    }
}
