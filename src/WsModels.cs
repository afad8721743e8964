/*
 * Plain data carriers for condition list entries, live price ticks, order notices, and condition
 * entry or exit events. Only WsRealPriceData holds numbers; the other classes keep every value as
 * a string.
 */
namespace TelviDex
{
    // ───── 조건검색 목록 ─────
    public class WsConditionItem
    {
        public string Seq { get; set; }    // 조건 일련번호 (인덱스)
        public string Name { get; set; }   // 조건명
    }

    // ───── 실시간 시세 (현재가) ─────
    public class WsRealPriceData
    {
        public string StockCode { get; set; }   // 단축코드
        /// <summary>
        /// Numeric fields default to 0, so a tick that is missing a value cannot be told apart from
        /// a real zero.
        /// </summary>
        public long 현재가 { get; set; }
        public long 전일대비 { get; set; }
        public double 등락율 { get; set; }
        public long 거래량 { get; set; }
        public long 거래대금 { get; set; }
        public long 시가 { get; set; }
        public long 고가 { get; set; }
        public long 저가 { get; set; }
    }

    // ───── 주문접수/체결 ─────
    public class WsOrderNotifyData
    {
        public string Gubun { get; set; }
        public string AccNo { get; set; }
        public string StockCode { get; set; }
        public string OrderNo { get; set; }
        public string StockName { get; set; }
        public string BuySellType { get; set; }
        public string OrderStatus { get; set; }
        public string OrderQty { get; set; }
        public string RemainQty { get; set; }
        public string FillPrice { get; set; }
        public string FillQty { get; set; }
    }

    // ───── 조건검색 편입/이탈 ─────
    public class WsRealConditionData
    {
        public string CondSeq { get; set; }
        public string StockCode { get; set; }
        public string EntType { get; set; }
        public string FillTime { get; set; }
        public string BuySellType { get; set; }
        public string StockName { get; set; }
        public string CondName { get; set; }
    }

    /// <summary>
    /// Adds no members, so it carries exactly the same fields as WsRealConditionData and can be
    /// passed wherever that type is expected.
    /// </summary>
    public class WsCnsrReqItem : WsRealConditionData { }
}
