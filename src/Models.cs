/*
 * Plain data classes for stock balances, daily price rows, outstanding orders, condition searches
 * with their matched items, and TradingView signals. Each class has a parameterless constructor,
 * and most also have one that fills their properties in a fixed parameter order.
 */
using System;
using System.Collections.Generic;

namespace TelviDex
{
    /// <summary>
    /// 수익률 and 평가손익 are stored exactly as passed; nothing here derives them from 매입가 and 현재가.
    /// </summary>
    public class StockBalance
    {

        public StockBalance()
        {
        }

        /// <summary>
        /// 체결시간 is not a parameter and stays null unless it is set afterwards.
        /// </summary>
        public StockBalance(string 종목코드, string 종목명, double 평가손익, double 수익률, double 매입가, double 현재가)
        {
            this.종목코드 = 종목코드;
            this.종목명 = 종목명;
            this.평가손익 = 평가손익;
            this.수익률 = 수익률;
            this.매입가 = 매입가;
            this.현재가 = 현재가;
        }
        public string 종목코드 { get; set; }
        public string 종목명 { get; set; }
        public string 체결시간 { get; set; }
        public double 평가손익 { get; set; }
        public double 수익률 { get; set; }
        public double 매입가 { get; set; }
        public double 현재가 { get; set; }

    }

    public class StockInfo
    {
        public StockInfo()
        {
        }

        /// <summary>
        /// Prices, 거래량 and 금액 are ints limited to int.MaxValue; only 등락률 is a double.
        /// </summary>
        public StockInfo(string 날짜, int 시가, int 고가, int 저가, int 종가, int 전일비, double 등락률, int 거래량, int 금액)
        {
            this.날짜 = 날짜;
            this.시가 = 시가;
            this.고가 = 고가;
            this.저가 = 저가;
            this.종가 = 종가;
            this.전일비 = 전일비;
            this.등락률 = 등락률;
            this.거래량 = 거래량;
            this.금액 = 금액;
        }
        public string 날짜 { get; set; }
        public int 시가 { get; set; }
        public int 고가 { get; set; }
        public int 저가 { get; set; }

        public int 종가 { get; set; }
        public int 전일비 { get; set; }
        public double 등락률 { get; set; }
        public int 거래량 { get; set; }
        public int 금액 { get; set; }

    }

    /// <summary>
    /// 미체결수량 is stored independently of 주문수량; nothing here keeps it at or below 주문수량.
    /// </summary>
    public class OutstandingOrder
    {
        public OutstandingOrder()
        {
        }

        /// <summary>
        /// All arguments are positional. 주문수량, 주문가격 and 미체결수량 are adjacent ints, so swapping them
        /// still compiles.
        /// </summary>
        public OutstandingOrder(string 주문번호, string 종목코드, string 종목명, int 주문수량, int 주문가격, int 미체결수량, string 주문구분, string 시간, int 현재가)
        {
            this.주문번호 = 주문번호;
            this.종목코드 = 종목코드;
            this.종목명 = 종목명;
            this.주문수량 = 주문수량;
            this.주문가격 = 주문가격;
            this.미체결수량 = 미체결수량;
            this.주문구분 = 주문구분;
            this.시간 = 시간;
            this.현재가 = 현재가;
        }
        public string 주문번호 { get; set; }
        public string 종목코드 { get; set; }
        public string 종목명 { get; set; }
        public int 주문수량 { get; set; }
        public int 주문가격 { get; set; }
        public int 미체결수량 { get; set; }
        public string 주문구분 { get; set; }
        public string 시간 { get; set; }
        public int 현재가 { get; set; }

    }

    public class ConditonObject
    {
        /// <summary>
        /// Leaves itemObjetList null; only the other constructor creates it.
        /// </summary>
        public ConditonObject()
        {
        }
        /// <summary>
        /// int.Parse normalizes the number, so "007" becomes "7", and it throws for empty or
        /// non-numeric text.
        /// </summary>
        public ConditonObject(string 조건식번호, string 조건식명)
        {
            //조건번호는 C#보낸후돌아온다음 정수형으로 파씽되므로 더미데이트도 정수형으로변환해줘야됨
            this.조건식번호 = int.Parse(조건식번호).ToString();
            this.조건식명 = 조건식명;
            this.itemObjetList = new List<ItemObject>();
        }

        public string 조건식번호 { get; set; }
        public string 조건식명 { get; set; }
        public List<ItemObject> itemObjetList { get; set; }

    }

    public class ItemObject
    {

        public ItemObject()
        {
        }

        /// <summary>
        /// 현재가 is an Int64, while 등락률 stays a string stored as given.
        /// </summary>
        public ItemObject(string 종목코드, string 종목명, Int64 현재가, string 등락률, int 전일대비, int 거래량)
        {
            this.종목코드 = 종목코드;
            this.종목명 = 종목명;
            this.현재가 = 현재가;
            this.등락률 = 등락률;
            this.전일대비 = 전일대비;
            this.거래량 = 거래량;
        }

        public string 종목코드 { get; set; }
        public string 종목명 { get; set; }
        public Int64 현재가 { get; set; }
        public string 등락률 { get; set; }
        public int 전일대비 { get; set; }
        public int 거래량 { get; set; }
    }

    // TradingView 매수/매도 신호 모델
    public class TradingViewModel
    {
        /// <summary>
        /// Every field is a string and nothing here parses them, so price and timenow keep their
        /// text form.
        /// </summary>
        public string exchange { get; set; }
        public string ticker { get; set; }
        public string price { get; set; }
        public string position { get; set; }
        public string timenow { get; set; }
        public string type { get; set; }
        public string message { get; set; }
        public string action { get; set; }
        public string tickername { get; set; }
    }
}
