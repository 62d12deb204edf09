/*
 * An exception that carries an IBPSErrorCode. Its ToString prints the code's name, then its
 * integer in parentheses, then the message, and leaves out the stack trace that Exception.ToString
 * would include.
 */
using System;

namespace IBProxyServer
{
    /// <summary>
    /// IBProxyServer 內部錯誤, 帶有錯誤碼
    /// </summary>
    public class IBPSException : Exception
    {
        public IBPSException(IBPSErrorCode errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public IBPSErrorCode ErrorCode { get; private set; }

        public override string ToString()
        {
            return String.Format("EC:{0}({1}) EM:{2}", ErrorCode, (int)ErrorCode, Message);
        }
    }
}
