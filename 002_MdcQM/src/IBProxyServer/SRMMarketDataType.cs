/*
 * Builds a market-data-type message for one market-data request, carrying the request id and the
 * kind of data being served.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace IBProxyServer {
    /** <summary>市場資料類型訊息</summary> */
    public class SRMMarketDataType : SRMBase {
        /** <summary>構造一市場資料類型, 預設為即時資料</summary> */
        public SRMMarketDataType(CRMRequestMarketData Message) : base(SRMessageType.MarketDataType, 1) {
            ReqId = Message.ReqId;
            // Every instance starts as Realtime. Because MarketDataType is a public field, a
            // caller can set another kind before the message is written.
            MarketDataType = DataType.Realtime;
        }

        public Int32 ReqId { get; private set; }
        public DataType MarketDataType;

        public enum DataType {
            Realtime = 1,
            Frozen = 2,
            Delayed = 3,
            DelayedFrozen = 4,
        }

        protected override void onMakeByteArray(IBSession sess, List<Byte> ret) {
            IBParamsList.AddParameter(ret, ReqId); // INT:reqId
            IBParamsList.AddParameter(ret, MarketDataType); // INT:marketDataType
        }
        public override String ToString() {
            StringBuilder ret = new StringBuilder();
            ret.Append(base.ToString());
            ret.Append(", ReqId:"); ret.Append(ReqId);
            // The cast makes ToString print the enum number rather than the name, for example 3
            // for Delayed.
            ret.Append(", MarketDataType:"); ret.Append((Int32)MarketDataType);
            return ret.ToString();
        }
    }
}
