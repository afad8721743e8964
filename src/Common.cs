/*
 * Process-wide static state shared across the program: login flag, item list, API adapter,
 * condition and order lists, and member data.
 */
using System.Collections.Generic;


namespace TelviDex
{
    static class Common
    {
        public static bool isLogin { get; set; }
        
        /// <summary>
        /// Starts null, unlike the lists below.
        /// </summary>
        public static List<ItemInfo>  itemInfoList { get; set; }

        public static KiwoomApiAdapter openApi { get; set; } = new KiwoomApiAdapter();
        public static List<ConditonObject> conditionObjectList = new List<ConditonObject>();
        public static List<OrderModel> orderList = new List<OrderModel>();

        public static MemberModel memberModel = new MemberModel();
    }
}
