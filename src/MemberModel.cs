/*
 * Holds member data in static fields, so every instance, including Common.memberModel, reads and
 * writes the same values.
 */
using System.Collections.Generic;



namespace TelviDex
{
    partial class MemberModel
    {
        /// <summary>
        /// 만료일
        /// </summary>

        public static string memberId = "", password = "", expirationDt = "";

        public static int allowOrderCnt = 0;

        public static string code = "", name = "", status = "";

        /// <summary>
        /// 계좌
        /// </summary>

        public static List<string> 계좌 = new List<string>();

    }

}
