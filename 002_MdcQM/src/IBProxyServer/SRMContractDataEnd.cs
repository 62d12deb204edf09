/*
 * Builds the message that closes the contract-data replies for one request. It carries only that
 * request's ReqId, at message version 1.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace IBProxyServer {
    /** <summary>合約詳細內容結束訊息</summary> */
    public class SRMContractDataEnd : SRMBase {
        /** <summary>構造一訊息</summary> */
        public SRMContractDataEnd(CRMRequestContractData Message) : base(SRMessageType.ContractDataEnd, 1) {
            ReqId = Message.ReqId;
        }

        public Int32 ReqId { get; private set; }

        protected override void onMakeByteArray(IBSession sess, List<Byte> ret) {
            // ReqId is the only field written, and it must match the ReqId of the SRMContractData
            // replies it closes.
            IBParamsList.AddParameter(ret, ReqId); // INT:reqId
        }
        public override String ToString() {
            StringBuilder ret = new StringBuilder();
            ret.Append(base.ToString());
            ret.Append(", ReqId:"); ret.Append(ReqId);
            return ret.ToString();
        }
    }
}
