/*
 * Builds an outgoing historical-tick message that carries a request id, a list of tick items and a
 * done flag. The caller creates it from the originating request, appends TickItem entries to the
 * public Ticks list and sets Done. onMakeByteArray then writes the id, the current count and each
 * item in list order, so the count written always equals the number of items that follow it.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace IBProxyServer {
    /** <summary>歷史資料 Tick</summary> */
    public class SRMHistoricalTick : SRMBaseNOV {
        /** <summary>構造一歷史 Tick 資料</summary> */
        public SRMHistoricalTick(CRMReqHistoricalTicks Message) : base(SRMessageType.HistoricalTick) {
            ReqId = Message.ReqId;
            Ticks = new List<TickItem>();
        }

        public Int32 ReqId { get; private set; }
        /// <summary>
        /// This field is public and mutable. It starts as an empty list, so serialization and
        /// ToString see zero ticks rather than null unless a caller replaces it.
        /// </summary>
        public List<TickItem> Ticks;
        public bool Done;

        /** <summary>歷史資料 Tick 的個別項目</summary> */
        public class TickItem {

            public TickItem() {
            }

            public Int64 Date;
            public Double Price;
            public UInt32 Volume;
            /// <summary>
            /// Each item writes four parameters: LONG date, an INT that is always 0, DOUBLE price,
            /// and Volume widened from UInt32 to LONG.
            /// </summary>
            internal void onMakeByteArray(IBSession sess, List<byte> ret) {
                IBParamsList.AddParameter(ret, Date); // LONG:date
                IBParamsList.AddParameter(ret, 0); // INT
                IBParamsList.AddParameter(ret, Price); // DOUBLE:price
                IBParamsList.AddParameter(ret, (Int64)Volume); // LONG:volume
            }
            public override string ToString() {
                StringBuilder ret = new StringBuilder();
                ret.Append("Date:"); ret.Append(Date);
                ret.Append(", Price:"); ret.Append(Price);
                ret.Append(", Volume:"); ret.Append(Volume);
                return ret.ToString();
            }
        }

        protected override void onMakeByteArray(IBSession sess, List<Byte> ret) {
            IBParamsList.AddParameter(ret, ReqId); // INT:reqId
            IBParamsList.AddParameter(ret, Ticks.Count); // INT:count
            foreach (TickItem item in Ticks) {
                item.onMakeByteArray(sess, ret);
            }
            IBParamsList.AddParameter(ret, Done, false); // BOOL:done
        }
        public override String ToString() {
            StringBuilder ret = new StringBuilder();
            ret.Append(base.ToString());
            ret.Append(", ReqId:"); ret.Append(ReqId);
            ret.Append(", Ticks:[Count:"); ret.Append(Ticks.Count);
            // Shows only the first and last ticks. With 3 ticks the result reads Count:3,
            // [0]=[first] ... [2]=[third]; with none it reads just Count:0.
            if (Ticks.Count == 1) {
                ret.AppendFormat(", [0]:[{0}]", Ticks[0].ToString());
            } else if (Ticks.Count >= 2) {
                ret.AppendFormat(", [0]=[{0}] ... [{1}]=[{2}]", Ticks[0].ToString(), Ticks.Count-1, Ticks[Ticks.Count-1].ToString());
            }
            ret.Append("]");
            ret.Append(", Done:"); ret.Append(Done);
            return ret.ToString();
        }
    }
}
