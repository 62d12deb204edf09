/*
 * Parses a cancel-market-depth message: the base constructor is given the message type and
 * supported version 1, then only the request id is read from the session.
 */
using System;
using System.Text;

namespace IBProxyServer {
    /** <summary>訊息 - 取消市場深度</summary> */
    public class CRMCancelMarketDepth : CRMReqIdBase {
        /** <summary>構造一市場深度取消</summary> */
        internal CRMCancelMarketDepth(IBSession parent) : base(parent, CRMessageType.CancelMarketDepth, 1) {
            ReqId = parent.ReadInt();
        }
        public override String ToString() {
            StringBuilder ret = new StringBuilder();
            ret.Append(base.ToString());
            ret.Append(", ReqId:"); ret.Append(ReqId);
            return ret.ToString();
        }
    }
}
