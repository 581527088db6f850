/*
 * Holds four shopkeeper lines that ShopManager.Start parses from JSON.
 */
namespace Shops
{
    public class ShopDialogues
    {
        public string entry;
        public string purchase;
        public string keepLooking;
        public string exit;
    }
}
