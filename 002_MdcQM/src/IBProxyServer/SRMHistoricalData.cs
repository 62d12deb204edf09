/*
 * Builds the outgoing historical-data reply for one request. The constructor copies the request id
 * and starts an empty bar list, and callers then fill in the date strings and the bars.
 * SendByteArray turns everything into one byte list through IBParamsList. The order is the message
 * type, then the version for older servers only, then the id, both date strings, the bar count and
 * each bar's fields. ToString gives a log summary that shows only the first and last bars.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;



namespace IBProxyServer
{

    public class SRMHistoricalData : SRMBase
    {
        public int ReqId { get; private set; }
        public string StartDateStr;
        public string EndDateStr;

        public List<BarItem> Bars;

        /// <summary>
        /// The base receives version 3. StartDateStr and EndDateStr stay null until a caller sets
        /// them, and Bars has a count of 0 until it is filled.
        /// </summary>
        public SRMHistoricalData(CRMRequestHistoricalData Message) 
            : base(SRMessageType.HistoricalData, 3)
        {
            ReqId = Message.ReqId;
            Bars = new List<BarItem>();
        }

        public override List<byte> SendByteArray(IBSession sess)
        {
            List<byte> ret = new List<byte>();
            IBParamsList.AddParameter(ret, MessageType);
            // For a server version of 123 the version field is written. For 124 or above it is
            // left out, so the reader sees one field fewer in the header.
            if (sess.ServerVersion < 124)
            {
                IBParamsList.AddParameter(ret, Version);
            }
            onMakeByteArray(sess, ret);
            return ret;
        }

        protected override void onMakeByteArray(IBSession sess, List<byte> ret)
        {
            IBParamsList.AddParameter(ret, ReqId);
            IBParamsList.AddParameter(ret, StartDateStr);
            IBParamsList.AddParameter(ret, EndDateStr);
            // The count goes before the bars so the reader knows how many bar records follow. It
            // always equals the number of items written by the loop below.
            IBParamsList.AddParameter(ret, Bars.Count);
            foreach (BarItem item in Bars)
            {
                item.onMakeByteArray(sess, ret);
            }
        }

        public override string ToString()
        {
            StringBuilder s = new StringBuilder();
            s.Append(base.ToString());
            s.Append(", ReqId:");
            s.Append(ReqId);
            s.Append(", StartDateStr:");
            s.Append(StartDateStr);
            s.Append(", EndDateStr:");
            s.Append(EndDateStr);
            s.Append(", Bars:[Count:");
            s.Append(Bars.Count);
            // With one bar the summary reads "[0]:[...]". With 5 bars it shows the first bar and
            // then "[4]=[...]" for the last. With no bars it shows only the count.
            if (Bars.Count == 1)
            {
                s.AppendFormat(", [0]:[{0}]", Bars[0].ToString());
            }
            else if (Bars.Count >= 2)
            {
                s.AppendFormat(", [0]=[{0}] ... [{1}]=[{2}]", Bars[0].ToString(), (Bars.Count - 1) , Bars[Bars.Count-1].ToString());
            }
            s.Append("]");

            return s.ToString();
        }

        public class BarItem
        {
            public long Date;
            public double Open;
            public double High;
            public double Low;
            public double Close;
            public ulong Volume;
            public double WAP;
            public bool HasGaps;
            public int BarCount;

            /// <summary>
            /// WAP and BarCount default to -1 and HasGaps to false, so fields the caller never sets
            /// are sent as -1 or false rather than 0.
            /// </summary>
            public BarItem()
            {
                WAP = -1;
                HasGaps = false;
                BarCount = -1;
            }

            internal void onMakeByteArray(IBSession sess, List<byte> ret)
            {
                IBParamsList.AddParameter(ret, Date);
                IBParamsList.AddParameter(ret, Open);
                IBParamsList.AddParameter(ret, High);
                IBParamsList.AddParameter(ret, Low);
                IBParamsList.AddParameter(ret, Close);
                // Volume is held as an unsigned long but written as a double, so values above 2^53
                // cannot be represented exactly.
                IBParamsList.AddParameter(ret, (double)Volume);
                IBParamsList.AddParameter(ret, WAP);
                // Follows the same server-version rule as the header: at version 124 or above the
                // HasGaps field is left out, and each bar carries one field fewer.
                if (sess.ServerVersion < 124)
                {
                    IBParamsList.AddParameter(ret, HasGaps, true);
                }
                IBParamsList.AddParameter(ret, BarCount);
            }

            public override string ToString()
            {
                StringBuilder s = new StringBuilder();
                s.Append("Date:");
                s.Append(Date);
                s.Append(", Open:");
                s.Append(Open);
                s.Append(", High:");
                s.Append(High);
                s.Append(", Low:");
                s.Append(Low);
                s.Append(", Close:");
                s.Append(Close);
                s.Append(", Volume:");
                s.Append(Volume);
                s.Append(", WAP:");
                s.Append(WAP);
                s.Append(", HasGaps:");
                s.Append(HasGaps);
                s.Append(", BarCount:");
                s.Append(BarCount);

                return s.ToString();
            }
        }
    }
}
