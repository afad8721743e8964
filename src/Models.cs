using System;
using System.Collections.Generic;

namespace TelviDex
{
    public class StockBalance
    {

        public StockBalance()
        {
        }

        public StockBalance(string value1, string value2, double value3, double value4, double value5, double value6)
        {
            this.종목코드 = value1;
            this.종목명 = value2;
            this.평가손익 = value3;
            this.수익률 = value4;
            this.매입가 = value5;
            this.현재가 = value6;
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

        public StockInfo(string value1, int value2, int value3, int value4, int value5, int value6, double value7, int value8, int value9)
        {
            this.날짜 = value1;
            this.시가 = value2;
            this.고가 = value3;
            this.저가 = value4;
            this.종가 = value5;
            this.전일비 = value6;
            this.등락률 = value7;
            this.거래량 = value8;
            this.금액 = value9;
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

    public class OutstandingOrder
    {
        public OutstandingOrder()
        {
        }

        public OutstandingOrder(string value1, string value2, string value3, int value4, int value5, int value6, string value7, string value8, int value9)
        {
            this.주문번호 = value1;
            this.종목코드 = value2;
            this.종목명 = value3;
            this.주문수량 = value4;
            this.주문가격 = value5;
            this.미체결수량 = value6;
            this.주문구분 = value7;
            this.시간 = value8;
            this.현재가 = value9;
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
        public ConditonObject()
        {
        }
        public ConditonObject(string value1, string value2)
        {
            //조건번호는 C#보낸후돌아온다음 정수형으로 파씽되므로 더미데이트도 정수형으로변환해줘야됨
            this.조건식번호 = int.Parse(value1).ToString();
            this.조건식명 = value2;
            // Starts empty, but the parameterless constructor leaves this null, for example after
            // JSON deserialization without the field.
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

        public ItemObject(string value1, string value2, Int64 value3, string value4, int value5, int value6)
        {
            this.종목코드 = value1;
            this.종목명 = value2;
            this.현재가 = value3;
            this.등락률 = value4;
            this.전일대비 = value5;
            this.거래량 = value6;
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
