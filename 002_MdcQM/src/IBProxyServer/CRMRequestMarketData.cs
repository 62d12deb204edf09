/*
 * Parses a client's market-data request from the session's input stream, entirely inside the
 * constructor. Fields are read in a fixed wire order, and each optional field is read only when
 * the session's ServerVersion reaches that field's threshold. Every read consumes the next value,
 * so a wrong threshold or a reordered read shifts every field after it. The parsed values are
 * exposed as read-only properties, and ToString joins them into one line.
 */
namespace IBProxyServer
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    public class CRMRequestMarketData : CRMRealtimeReqIdBase
    {
        /// <summary>
        /// The base constructor receives the message type and the fixed 11. Everything after that
        /// reads the body, so nothing may be read before this call returns.
        /// </summary>
        internal CRMRequestMarketData(IBSession parent):
            base(parent, CRMessageType.RequestMarketData, 11)
        {
            // ReqId is read before any version-gated field. Only the thresholds decide which of
            // the later reads happen.
            this.ReqId = parent.ReadInt();

            // Below version 37 no ConId is present on the wire, so ConId stays 0. For example, at
            // ServerVersion 36 ConId is skipped, but GenericTickList (31) and Snapshot (35) are
            // still read further down.
            if (parent.ServerVersion >= 37)
                this.ConId = parent.ReadInt();

            this.Symbol = parent.ReadString();
            this.SecType = parent.ReadString();
            this.Expiry = parent.ReadString();
            this.Strike = parent.ReadDouble();
            this.Right = parent.ReadString();

            // Each gated string that is skipped stays null, not empty.
            if (parent.ServerVersion >= 15)
                this.Multiplier = parent.ReadString();

            this.Exchange = parent.ReadString();
            if (parent.ServerVersion >= 14)
                this.PrimaryExch = parent.ReadString();

            this.Currency = parent.ReadString();
            if (parent.ServerVersion >= 2)
                this.LocalSymbol = parent.ReadString();

            if (parent.ServerVersion >= 68)
                this.TradingClass = parent.ReadString();

            // Calling Equals on the literal means a null SecType gives false instead of throwing.
            // Only exactly "BAG" reads a leg count.
            if ("BAG".Equals(SecType))
            {
                int comboLegsCount = parent.ReadInt();
                // A count of zero or less reads no legs and leaves ComboLegs null rather than an
                // empty list.
                if (comboLegsCount > 0)
                {
                    this.ComboLegs = new List<ComboLeg>();
                    for (int i = 0; i < comboLegsCount; i++)
                    {
                        // Each ComboLeg reads its own fields from the same session, so the legs
                        // consume the stream in sequence.
                        ComboLeg comboLeg = new ComboLeg(parent);
                        this.ComboLegs.Add(comboLeg);
                    }
                }
            }

            if (parent.ServerVersion >= 40)
            {
                // A bool flag comes first. When it is false, no UnderComp body follows and
                // UnderComp stays null.
                if (parent.ReadBool())
                    this.UnderComp = new UnderComp(parent);
            }

            if (parent.ServerVersion >= 31)
                this.GenericTickList = parent.ReadString();

            if (parent.ServerVersion >= 35)
                this.Snapshot = parent.ReadBool();

            if (parent.ServerVersion >= 114)
                this.RegulatorySnaphsot = parent.ReadBool();

            // The options arrive as one string, which TagValue.StringToArr turns into the list.
            if (parent.ServerVersion >= 70)
                this.MktDataOptions = TagValue.StringToArr(parent.ReadString());
        }

        public int ConId { get; private set; }
        public string Symbol { get; private set; }
        public string SecType { get; private set; }
        public string Expiry { get; private set; }
        public double Strike { get; private set; }
        public string Right { get; private set; }
        public string Multiplier { get; private set; }
        public string Exchange { get; private set; }
        public string Currency { get; private set; }
        public string LocalSymbol { get; private set; }
        public string PrimaryExch { get; private set; }
        public string TradingClass { get; private set; }
        public string SecIdType { get; private set; }
        public string SecId { get; private set; }
        public string ComboLegsDescription { get; private set; }
        public List<ComboLeg> ComboLegs { get; private set; }
        public UnderComp UnderComp { get; private set; }
        public string GenericTickList { get; private set; }
        public bool Snapshot { get; private set; }
        public bool RegulatorySnaphsot { get; private set; }
        public List<TagValue> MktDataOptions { get; private set; }

        /// <summary>
        /// The result starts with the base text and then appends each field as ", Name:value". Null
        /// strings append nothing after their label.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(base.ToString());
            sb.Append(", ReqId:");
            sb.Append(ReqId);
            sb.Append(", ConId:");
            sb.Append(ConId);
            sb.Append(", Symbol:");
            sb.Append(Symbol);
            sb.Append(", SecType:");
            sb.Append(SecType);
            sb.Append(", Expiry:");
            sb.Append(Expiry);
            sb.Append(", Strike:");
            sb.Append(Strike);
            sb.Append(", Right:");
            sb.Append(Right);
            sb.Append(", Multiplier:");
            sb.Append(Multiplier);
            sb.Append(", Exchange:");
            sb.Append(Exchange);
            sb.Append(", LocalSymbol:");
            sb.Append(LocalSymbol);
            sb.Append(", PrimaryExch:");
            sb.Append(PrimaryExch);
            sb.Append(", TradingClass:");
            sb.Append(TradingClass);
            sb.Append(", SecIdType:");
            sb.Append(SecIdType);
            sb.Append(", SecId:");
            sb.Append(SecId);
            sb.Append(", ComboLegsDescription:");
            sb.Append(ComboLegsDescription);
            sb.Append(", ComboLegs:");
            sb.Append(ComboLegs);
            sb.Append(", UnderComp:");
            sb.Append(this.UnderComp);
            sb.Append(", GenericTickList:");
            sb.Append(GenericTickList);
            sb.Append(", Snapshot:");
            sb.Append(Snapshot);
            sb.Append(", MktDataOptions:");
            sb.Append(TagValue.ArrToString(MktDataOptions));
            return sb.ToString();
        }
    }
}
