/*
 * Defines message types that are read from or written to an IBSession. The client-request classes
 * (CRM prefix) fill their properties inside their constructors by reading fields from the session
 * in a fixed order, so each constructor's read sequence must match the incoming field layout
 * exactly. UnderComp is read the same way. SRMTickSnapshotEnd is an outgoing message built from a
 * market-data request; it keeps only that request's id and serializes it. The ToString overrides
 * build one-line descriptions that start with the base description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Net.Sockets;

using System.Resources;

namespace IBProxyServer {
    /** <summary>底層比較(UnderComp)物件</summary> */
    public class UnderComp {
        /// <summary>
        /// Reads an int contract id and then two doubles, in exactly this order; swapping the reads
        /// would assign Delta's value to Price.
        /// </summary>
        internal UnderComp(IBSession parent) {
            ConId = parent.ReadInt();
            Delta = parent.ReadDouble();
            Price = parent.ReadDouble();
        }
        public Int32 ConId { get; private set; }
        public Double Delta { get; private set; }
        public Double Price { get; private set; }

        public override string ToString() {
            return String.Format("[ConId:{0}, Delta:{1}, Price:{2}]", ConId, Delta, Price);
        }
    }

    /** <summary>tickSnapshotEnd事件物件</summary> */
    public class SRMTickSnapshotEnd : SRMBase {
        /** <summary>構造一訊息</summary> */
        public SRMTickSnapshotEnd(CRMRequestMarketData Message) : base(SRMessageType.TickSnapshotEnd, 1) {
            // Copies only the request id from the originating CRMRequestMarketData; nothing else
            // of that message is kept.
            ReqId = Message.ReqId;
        }

        public Int32 ReqId { get; private set; }

        /// <summary>
        /// The body is a single INT parameter holding the request id.
        /// </summary>
        protected override void onMakeByteArray(IBSession sess, List<Byte> ret) {
            IBParamsList.AddParameter(ret, ReqId); // INT:reqId
        }
        public override String ToString() {
            StringBuilder ret = new StringBuilder();
            ret.Append(base.ToString());
            ret.Append(", ReqId:"); ret.Append(ReqId);
            return ret.ToString();
        }
    }

    /** <summary>訊息範例 - RequestMarketDataType</summary> */
    public class CRMRequestMarketDataType : CRMBase {
         /** <summary>構造一市場資料類型訊息物件</summary> */
         internal CRMRequestMarketDataType(IBSession parent) : base(parent, CRMessageType.RequestMarketDataType, 1) {
			// The body is one int read right after the base constructor consumes its part; version
			// 1 is passed to the base.
			MarketDataType = parent.ReadInt();
        }
        public Int32 MarketDataType { get; private set; }
        public override String ToString() {
            StringBuilder ret = new StringBuilder();
            ret.Append(base.ToString());
            ret.Append(", MarketDataType:"); ret.Append(MarketDataType);
            return ret.ToString();
        }
    }

    /** <summary>訊息 - 要求合約詳細內容</summary> */
    public class CRMRequestContractData : CRMReqIdBase {
        /** <summary>建構函式</summary> */
        internal CRMRequestContractData(IBSession parent)
			: base(parent, CRMessageType.RequestContractData, 8) {

		    // Fields are read strictly in wire order, starting with ReqId, which is declared in
		    // CRMReqIdBase and assigned here.
		    ReqId = parent.ReadInt();
			ConId = parent.ReadInt();
			Symbol = parent.ReadString();
			SecType = parent.ReadString();
			Expiry = parent.ReadString();
			Strike = parent.ReadDouble();
			Right = parent.ReadString();
			Multiplier = parent.ReadString();
			Exchange = parent.ReadString();
			// PrimaryExch is on the wire only from version 8. For older messages it stays null,
			// and the next read goes straight to Currency.
			if (Version >= 8) {
				PrimaryExch = parent.ReadString();
			}
			Currency = parent.ReadString();
			LocalSymbol = parent.ReadString();
			TradingClass = parent.ReadString();
			// IncludeExpired sits between TradingClass and SecIdType, and its encoding is left to
			// ReadBool.
			IncludeExpired = parent.ReadBool();
			SecIdType = parent.ReadString();
			SecId = parent.ReadString();
        }
        public Int32 ConId { get; private set; }
        public String Symbol { get; private set; }
        public String SecType { get; private set; }
        public String Expiry { get; private set; }
        public Double Strike { get; private set; }
        public String Right { get; private set; }
        public String Multiplier { get; private set; }
        public String Exchange { get; private set; }
        public String PrimaryExch { get; private set; }
        public String Currency { get; private set; }
        public String LocalSymbol { get; private set; }
        public String TradingClass { get; private set; }
        public bool IncludeExpired { get; private set; }
        public String SecIdType { get; private set; }
        public String SecId { get; private set; }

        public override string ToString() {
            StringBuilder ret = new StringBuilder();
            ret.Append(base.ToString());
            ret.Append(", ReqId:"); ret.Append(ReqId);
            ret.Append(", ConId:"); ret.Append(ConId);
            ret.Append(", Symbol:"); ret.Append(Symbol);
            ret.Append(", SecType:"); ret.Append(SecType);
            ret.Append(", Expiry:"); ret.Append(Expiry);
            ret.Append(", Strike:"); ret.Append(Strike);
            ret.Append(", Right:"); ret.Append(Right);
            ret.Append(", Multiplier:"); ret.Append(Multiplier);
            ret.Append(", Exchange:"); ret.Append(Exchange);
            ret.Append(", PrimaryExch:"); ret.Append(PrimaryExch);
            ret.Append(", LocalSymbol:"); ret.Append(LocalSymbol);
            ret.Append(", TradingClass:"); ret.Append(TradingClass);
            ret.Append(", IncludeExpired:"); ret.Append(IncludeExpired);
            ret.Append(", SecIdType:"); ret.Append(SecIdType);
            ret.Append(", SecId:"); ret.Append(SecId);
            return ret.ToString();
        }
    }

    /** <summary>訊息範例 - CancelMarketData</summary> */
    public class CRMCancelMarketData : CRMReqIdBase {
        /** <summary>構造一市場資料取消</summary> */
        internal CRMCancelMarketData(IBSession parent) : base(parent, CRMessageType.CancelMarketData ,2) {
			// The body is only the request id; version 2 is passed to the base.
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
