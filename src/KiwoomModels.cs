/*
 * Describes the account balance, unfilled order and realized profit responses, with every value
 * kept as a string. KV then turns those strings into numbers and plain stock codes. Each list
 * property starts as an empty list, so a new response object can be looped over without a null
 * check. The KV helpers do not throw on bad input and return 0 instead, so a real zero and an
 * unparsable value look the same.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TelviDex
{
    // ───── 계좌(REST 응답) ─────
    /// <summary>kt00018 계좌평가잔고내역요청 응답</summary>
    public class AccountBalanceResponse
    {
        public string tot_pur_amt { get; set; }              // 총매입금액
        public string tot_evlt_amt { get; set; }             // 총평가금액
        public string tot_evlt_pl { get; set; }              // 총평가손익
        public string prsm_dpst_aset_amt { get; set; }       // 추정예탁자산
        public string tot_prft_rt { get; set; }              // 총수익률(%)
        public List<AccountHoldingItem> acnt_evlt_remn_indv_tot { get; set; } = new List<AccountHoldingItem>();
    }

    public class AccountHoldingItem
    {
        public string stk_cd { get; set; }
        public string stk_nm { get; set; }
        public string evltv_prft { get; set; }               // 평가손익
        public string prft_rt { get; set; }                  // 수익률(%)
        public string pur_pric { get; set; }                 // 매입단가
        public string cur_prc { get; set; }                  // 현재가
        public string rmnd_qty { get; set; }                 // 보유수량
        public string trde_able_qty { get; set; }            // 매매가능수량
        public string pur_amt { get; set; }                  // 매입금액
        public string evlt_amt { get; set; }                 // 평가금액
        public string sum_cmsn { get; set; }                 // 수수료
        public string tax { get; set; }                      // 세금
    }

    /// <summary>ka10075 미체결요청 응답</summary>
    public class UnfilledOrdersResponse
    {
        public List<UnfilledOrderItem> oso { get; set; } = new List<UnfilledOrderItem>();
    }

    public class UnfilledOrderItem
    {
        public string ord_no { get; set; }
        public string stk_cd { get; set; }
        public string stk_nm { get; set; }
        public string ord_qty { get; set; }
        public string ord_pric { get; set; }
        public string oso_qty { get; set; }   // 미체결수량
        public string io_tp_nm { get; set; }
        public string tm { get; set; }
        public string cur_prc { get; set; }
    }

    /// <summary>ka10077 당일실현손익 응답</summary>
    public class DailyPnlResponse
    {
        public string tdy_rlzt_pl { get; set; }               // 당일실현손익
        public List<DailyPnlItem> tdy_rlzt_pl_dtl { get; set; } = new List<DailyPnlItem>();
    }

    public class DailyPnlItem
    {
        public string stk_cd { get; set; }
        public string stk_nm { get; set; }
        public string cntr_qty { get; set; }
        public string buy_uv { get; set; }
        public string cntr_pric { get; set; }
        public string tdy_sel_pl { get; set; }
        public string pl_rt { get; set; }
        public string cmsn { get; set; }
        public string tax { get; set; }
    }

    // ───── 키움 TR 수신 값 → 숫자 변환 ─────
    internal static class KV
    {
        /// <summary>
        /// Trims the text, then parses it with the integer style of the current culture. "-1500"
        /// gives -1500, but "1,500" fails and gives 0, and null also gives 0.
        /// </summary>
        internal static long L(string s)
        {
            long v;
            return long.TryParse(s?.Trim(), out v) ? v : 0;
        }
        internal static int I(string s)
        {
            int v;
            return int.TryParse(s?.Trim(), out v) ? v : 0;
        }
        /// <summary>
        /// Unlike L and I, this parses with NumberStyles.Any under the invariant culture. "1,234.5"
        /// gives 1234.5 and "-3.2" gives -3.2 whatever the machine's locale.
        /// </summary>
        internal static double D(string s)
        {
            double v;
            return double.TryParse(s?.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out v) ? v : 0;
        }
        /// <summary>
        /// Trims first, then drops the first character only when the result is exactly 7 characters
        /// long and starts with a letter. So " A005930 " becomes "005930", a 6-character code comes
        /// back unchanged, and null or empty gives an empty string.
        /// </summary>
        internal static string Code(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            s = s.Trim();
            // 키움은 코드앞에 "A" 접두 (예: A005930)
            if (s.Length == 7 && char.IsLetter(s[0])) return s.Substring(1);
            return s;
        }
    }
}
