/*
 * Defines event argument payloads for a market's code list, a connect result, a server message and
 * a connection status, plus the code and name pair that the code list holds.
 */
using System;
using System.Collections.Generic;

namespace TelviDex
{
    public class CodeListItem
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public class KiwoomCodeListLoadedArgs : EventArgs
    {
        public string Market { get; set; }
        public List<CodeListItem> Items { get; set; }
    }

    public class KiwoomEventConnectArgs : EventArgs
    {
        public int ReturnCode { get; set; }
        /// <summary>
        /// Starts as an empty string, unlike the other string properties here, which stay null
        /// until set.
        /// </summary>
        public string ReturnMsg { get; set; } = "";
    }

    public class KiwoomReceiveMsgArgs : EventArgs
    {
        public string sRQName { get; set; }
        public string sTrCode { get; set; }
        public string sMsg { get; set; }
    }

    public class WsConnectionStatusArgs : EventArgs
    {
        public bool IsConnected { get; set; }
        public bool IsError { get; set; }
        public string Message { get; set; }
    }
}
