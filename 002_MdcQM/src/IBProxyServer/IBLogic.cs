 /*
  * Defines fixed server errors as code and message pairs. SCodeMsgPair holds a code and message
  * that are set once in the constructor. EServerErrors exposes a shared not-connected instance
  * with code 504.
  */
 using System;
using System.Net.Sockets;

namespace IBProxyServer {
    /** <summary>Server常數錯誤集合</summary>*/
    class EServerErrors {
        /** <summary>尚末連線</summary>*/
        public static readonly SCodeMsgPair NOT_CONNECTED = new SCodeMsgPair(504, "Not connected");  
    }

    /** <summary>內部使用的錯誤碼與訊息</summary>*/
    class SCodeMsgPair {
        public SCodeMsgPair(Int32 code, String message) {
            this.code = code;
            this.message = message;
            Code = code;
            Message = message;
        }

        public Int32 Code { get; private set; }
        public String Message { get; private set; }

        private Int32 code;
        private String message;
    }
}
