/*
 * Describes one stock item by code and name, with optional market, order time and order price
 * fields.
 */
namespace TelviDex
{
    public class ItemInfo
    {
        public string itemCode { get; set; }
        public string itemName { get; set; }
        public string market { get; set; }   // "KOSPI" or "KOSDAQ", ETF/ETN/ELW
        public string orderTime { get; set; }
        public string orderPrice { get; set; }
        public ItemInfo(string itemCode, string itemName)
        {
            this.itemCode = itemCode;
            this.itemName = itemName;
        }
        /// <summary>
        /// Only this constructor sets market, which HogaPrice.getMarket reads to choose tick sizes.
        /// </summary>
        public ItemInfo(string itemCode, string itemName, string market)
        {
            this.itemCode = itemCode;
            this.itemName = itemName;
            this.market = market;
        }
        /// <summary>
        /// Leaves market null, so getMarket falls back to KOSPI for items built this way.
        /// </summary>
        public ItemInfo(string itemCode, string itemName, string orderTime, string orderPrice)
        {
            this.itemCode = itemCode;
            this.itemName = itemName;

            this.orderTime = orderTime;
            this.orderPrice = orderPrice;
        }

    }
}
