/*
 * Builds a string-valued tick for one market-data request, carrying the request id, the tick type
 * and the text value at message version 6.
 */
using System.Collections.Generic;
using System.Text;

namespace IBProxyServer
{
    /// <summary>
    /// 伺服端送出字串型態的 Tick
    /// </summary>
    public class SRMTickString : SRMBase {

        /// <summary>
        /// 初始化
        /// </summary>
        public SRMTickString(CRMRequestMarketData Message, TickType tickType, string value)
            : base(SRMessageType.TickString, 6)
        {
            ReqId = Message.ReqId;
            TickType = tickType;
            Value = value;
        }

        /// <summary>
        /// 要求編號
        /// </summary>
        public int ReqId {
            get;
            private set;
        } // ReqId

        /// <summary>
        /// TickType and Value are public fields, so a caller can change them after construction;
        /// ReqId cannot change.
        /// </summary>
        public TickType TickType;

        public string Value;


        #region SRMBase override

        /// <summary>
        /// 將本物件轉出 ByteArray
        /// </summary>
        protected override void onMakeByteArray(IBSession sess, List<byte> ret) {
            IBParamsList.AddParameter(ret, ReqId); // ReqId
            // The tick type is cast to its enum number, so LAST_TIMESTAMP goes out as 45. The
            // TickType values must therefore match what the receiver expects.
            IBParamsList.AddParameter(ret, (int)TickType); // TickType
            IBParamsList.AddParameter(ret, Value); // value
        }

        /// <summary>
        /// 產生訊息摘要
        /// </summary>
        public override string ToString() {
            StringBuilder ret = new StringBuilder();
            ret.Append(base.ToString());
            ret.Append(", ReqId:");
            ret.Append(ReqId);
            ret.Append(", TickType:");
            // Here the enum name is printed, for example LAST_TIMESTAMP, not the number sent on
            // the wire.
            ret.Append(this.TickType);
            ret.Append(", Value:");
            ret.Append(Value);

            return ret.ToString();
        }

        #endregion // SRMBase override
    }
}
