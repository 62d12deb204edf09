/*
 * Turns a market-depth request into read-only properties and prints them all, after the base
 * summary, in ToString. Each version-gated field has its own threshold.
 */
namespace IBProxyServer
{
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Parses a market-depth request from the session stream, reading each optional field only when
    /// the negotiated server version includes it.
    /// </summary>
    public class CRMRequestMarketDepth : CRMRealtimeReqIdBase
    {
        internal CRMRequestMarketDepth(IBSession parent) :
            base(parent, CRMessageType.RequestMarketDepth, 5)
        {
            // Unlike the historical-data request, no PrimaryExch field is read between Exchange
            // and Currency.
            this.ReqId = parent.ReadInt();

            // The gates differ per field: ConId and TradingClass need 68, Multiplier needs 15,
            // NumRows needs 19 and MktDepthOptions needs 70. Example: at version 60, Multiplier
            // and NumRows are read but ConId, TradingClass and the options are not, leaving them
            // 0, null and null.
            if (parent.ServerVersion >= 68)
                this.ConId = parent.ReadInt();

            this.Symbol = parent.ReadString();
            this.SecType = parent.ReadString();
            this.Expiry = parent.ReadString();
            this.Strike = parent.ReadDouble();
            this.Right = parent.ReadString();

            if (parent.ServerVersion >= 15)
                this.Multiplier = parent.ReadString();

            this.Exchange = parent.ReadString();
            this.Currency = parent.ReadString();
            this.LocalSymbol = parent.ReadString();

            if (parent.ServerVersion >= 68)
                this.TradingClass = parent.ReadString();

            if (parent.ServerVersion >= 19)
                this.NumRows = parent.ReadInt();

            // The option string is handed to TagValue.StringToArr, which builds the list. Below
            // version 70 nothing is read and MktDepthOptions stays null.
            if (parent.ServerVersion >= 70)
                this.MktDepthOptions = TagValue.StringToArr(parent.ReadString());
        }

        /// <summary>
        /// Only the constructor assigns these properties.
        /// </summary>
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
        public string TradingClass { get; private set; }
        public int NumRows { get; private set; }
        public List<TagValue> MktDepthOptions { get; private set; }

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
            sb.Append(", Currency:");
            sb.Append(Currency);
            sb.Append(", LocalSymbol:");
            sb.Append(LocalSymbol);
            sb.Append(", TradingClass:");
            sb.Append(TradingClass);
            sb.Append(", NumRows:");
            sb.Append(NumRows);
            sb.Append(", MktDepthOptions:");
            // The options go through TagValue.ArrToString rather than being appended directly, so
            // they print as text instead of the list's type name.
            sb.Append(TagValue.ArrToString(MktDepthOptions));
            return sb.ToString();
        }
    }
}
