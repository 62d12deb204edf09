/*
 * Represents an outgoing market-depth update, tied to a depth request by its request id. The full
 * constructor sets the book position, the operation (insert, update or remove), the side (ask or
 * bid), the price and the size. The short constructor sets only the id and leaves the rest at
 * their defaults: 0, Insert, Ask, 0.0 and 0. onMakeByteArray writes six parameters and sends both
 * enums as their integer values.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace IBProxyServer {
    /** <summary>行情市場深度訊息</summary> */
    public class SRMMarketDepth : SRMBase {
        /** <summary>構造一市場深度數據</summary> */
        public SRMMarketDepth(CRMRequestMarketDepth Message) : base(SRMessageType.MarketDepth, 1) {
            ReqId = Message.ReqId;
        }

        /** <summary>構造一市場深度數據</summary> */
        public SRMMarketDepth(CRMRequestMarketDepth Message, Int32 position, EOperation operation, ESide side, Double price, Int32 size) : base(SRMessageType.MarketDepth, 1) {
            ReqId = Message.ReqId;
            Position = position;
            Operation = operation;
            Side = side;
            Price = price;
            Size = size;
        }

        public Int32 ReqId { get; private set; }
        public Int32 Position {
            get;
            private set;
        }
        public EOperation Operation { get; private set; }
        public ESide Side { get; private set; }
        public Double Price { get; private set; }
        public Int32 Size { get; private set; }

        /// <summary>
        /// These numeric values are what gets serialized, so renumbering a member changes the bytes
        /// that are sent.
        /// </summary>
        public enum EOperation {
            Insert = 0,
            Update = 1,
            Remove = 2,
        }

        public enum ESide {
            Ask = 0,
            Bid = 1,
        }

        /// <summary>
        /// Writes in the order reqId, position, operation, side, price, size. For example, reqId 7,
        /// position 2, Update on Bid writes 7, 2, 1, 1, then the price and the size.
        /// </summary>
        protected override void onMakeByteArray(IBSession sess, List<Byte> ret) {
            IBParamsList.AddParameter(ret, ReqId); // INT:reqId
            IBParamsList.AddParameter(ret, Position); // INT:position
            IBParamsList.AddParameter(ret, (Int32)Operation); // INT:operation
            IBParamsList.AddParameter(ret, (Int32)Side); // INT:side
            IBParamsList.AddParameter(ret, Price); // DOUBLE:price
            IBParamsList.AddParameter(ret, Size); // INT:size
        }
        public override String ToString() {
            StringBuilder ret = new StringBuilder();
            ret.Append(base.ToString());
            ret.Append(", ReqId:"); ret.Append(ReqId);
            ret.Append(", Position:"); ret.Append(Position);
            // Enums are logged as numbers, matching their serialized form.
            ret.Append(", Operation:"); ret.Append((Int32)Operation);
            ret.Append(", Side:"); ret.Append((Int32)Side);
            ret.Append(", Price:"); ret.Append(Price);
            ret.Append(", Size:"); ret.Append(Size);
            return ret.ToString();
        }
    }
}
