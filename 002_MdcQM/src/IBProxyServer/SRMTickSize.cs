/*
 * Builds the server message that reports a size tick for one market-data request. The constructor
 * copies ReqId from the originating request and stores the tick type and size. onMakeByteArray
 * appends these three fields after whatever the base class writes. ToString extends the base
 * summary with the same fields.
 */
using System.Collections.Generic;
using System.Text;

namespace IBProxyServer
{
    /// <summary>
    /// 伺服端送出訊息基礎
    /// </summary>
    public class SRMTickSize : SRMBase {
        
        /// <summary>
        /// 初始化
        /// </summary>
        public SRMTickSize(CRMRequestMarketData Message, TickType tickType, long size) 
            : base(SRMessageType.TickSize, 6) 
        {
            // ReqId comes from the request that started the subscription, so the client can match
            // each tick to its own subscription.
            ReqId = Message.ReqId;
            TickType = tickType;
            Size = size;
        }

        /// <summary>
        /// 要求編號
        /// </summary>
        public int ReqId {
            get;
            private set;
        } // ReqId

        public TickType TickType;

        public long Size;


        #region SRMBase override

        /// <summary>
        /// 將本物件轉出 ByteArray
        /// </summary>
        protected override void onMakeByteArray(IBSession sess, List<byte> ret) {

            // The order ReqId, tick type as int, size is the layout the client decodes; reordering
            // these calls changes what it reads.
            IBParamsList.AddParameter(ret, ReqId); // ReqId
            IBParamsList.AddParameter(ret, (int)TickType); // TickType
            IBParamsList.AddParameter(ret, Size); // size
        }

        /// <summary>
        /// 產生訊息摘要
        /// </summary>
        public override string ToString() {
            // Starts from the base summary so the message type stays in the log line.
            StringBuilder ret = new StringBuilder();
            ret.Append(base.ToString());
            ret.Append(", ReqId:");
            ret.Append(ReqId);
            ret.Append(", TickType:");
            ret.Append(this.TickType);
            ret.Append(", Size:");
            ret.Append(Size);

            return ret.ToString();
        }

        #endregion // SRMBase override
    }
}
