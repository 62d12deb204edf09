/*
 * Parses a historical-data request from the session stream into read-only properties. The
 * constructor reads every field in wire order and skips the ones the negotiated ServerVersion does
 * not carry. It reads combo legs only for a BAG contract. ToString prints every property, giving
 * the combo-leg count instead of the legs themselves.
 */
namespace IBProxyServer
{
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Parses a historical-data request. The version field is present only below server version
    /// 124 (see CRMReqIdNOVerBase); the other optional fields follow the server version too.
    /// </summary>
    public class CRMRequestHistoricalData : CRMReqIdNOVerBase
    {
        internal CRMRequestHistoricalData(IBSession parent) :
            base(parent, CRMessageType.RequestHistoricalData, 6)
        {
            // ReqId is the first field this constructor reads. Any field read out of order shifts
            // all the fields that follow it.
            this.ReqId = parent.ReadInt();

            // ConId, and TradingClass below, are read only from server version 68. With an older
            // server they are not read and stay 0 and null. Example: at version 60 the next read
            // after ReqId is Symbol.
            if (parent.ServerVersion >= 68)
                this.ConId = parent.ReadInt();

            this.Symbol = parent.ReadString();
            this.SecType = parent.ReadString();
            this.Expiry = parent.ReadString();
            this.Strike = parent.ReadDouble();
            this.Right = parent.ReadString();
            this.Multiplier = parent.ReadString();
            this.Exchange = parent.ReadString();
            this.PrimaryExch = parent.ReadString();
            this.Currency = parent.ReadString();
            this.LocalSymbol = parent.ReadString();

            if (parent.ServerVersion >= 68)
                this.TradingClass = parent.ReadString();

            this.IncludeExpired = parent.ReadBool();
            this.EndDateTime = parent.ReadString();
            this.BarSizeSetting = parent.ReadString();
            this.DurationString = parent.ReadString();
            this.UseRTH = parent.ReadInt();
            this.WhatToShow = parent.ReadString();
            this.FormatDate = parent.ReadInt();

            // Combo legs follow only for the "BAG" security type.
            if ("BAG".Equals(SecType))
            {
                // The count is read only inside the BAG branch. "BAG".Equals is case-sensitive and
                // returns false for a null SecType, so "bag" or null reads no count. A count of
                // zero or less adds no legs and leaves ComboLegs null, which ToString shows as 0.
                int comboLegsCount = parent.ReadInt();
                if (comboLegsCount > 0)
                {
                    this.ComboLegs = new List<ComboLeg>();
                    for (int i = 0; i < comboLegsCount; i++)
                    {
                        // Each ComboLeg constructor takes its own fields from the session, so all
                        // legs must be read before the version-gated fields below.
                        this.ComboLegs.Add(new ComboLeg(parent));
                    }
                }
            }

            // KeepUpToDate is read only from version 124 and otherwise stays false. ChartOptions
            // below needs version 70 and otherwise stays null. Example: at version 100
            // ChartOptions is read but KeepUpToDate is not.
            if (parent.ServerVersion >= 124)
                this.KeepUpToDate = parent.ReadBool();

            if (parent.ServerVersion >= 70)
                this.ChartOptions = TagValue.StringToArr(parent.ReadString());
        }

        /// <summary>
        /// In this class only the constructor assigns these. Fields skipped for the server version
        /// keep their default values (0, false or null).
        /// </summary>
        public int ConId { get; private set; }
        public string Symbol { get; private set; }
        public string SecType { get; private set; }
        public string Expiry { get; private set; }
        public double Strike { get; private set; }
        public string Right { get; private set; }
        public string Multiplier { get; private set; }
        public string Exchange { get; private set; }
        public string PrimaryExch { get; private set; }
        public string Currency { get; private set; }
        public string LocalSymbol { get; private set; }
        public string TradingClass { get; private set; }
        public bool IncludeExpired { get; private set; }
        public string EndDateTime { get; private set; }
        public string BarSizeSetting { get; private set; }
        public string DurationString { get; private set; }
        public int UseRTH { get; private set; }
        public string WhatToShow { get; private set; }
        public int FormatDate { get; private set; }
        public List<ComboLeg> ComboLegs { get; private set; }
        public bool KeepUpToDate { get; private set; }
        public List<TagValue> ChartOptions { get; private set; }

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
            sb.Append(", PrimaryExch:");
            sb.Append(PrimaryExch);
            sb.Append(", Currency:");
            sb.Append(Currency);
            sb.Append(", LocalSymbol:");
            sb.Append(LocalSymbol);
            sb.Append(", TradingClass:");
            sb.Append(TradingClass);
            sb.Append(", IncludeExpired:");
            sb.Append(IncludeExpired);
            sb.Append(", EndDateTime:");
            sb.Append(EndDateTime);
            sb.Append(", BarSizeSetting:");
            sb.Append(BarSizeSetting);
            sb.Append(", DurationString:");
            sb.Append(DurationString);
            sb.Append(", UseRTH:");
            sb.Append(UseRTH);
            sb.Append(", WhatToShow:");
            sb.Append(WhatToShow);
            sb.Append(", FormatDate:");
            sb.Append(FormatDate);
            sb.Append(", ComboLegs:");
            // A null ComboLegs (not a BAG, or a count of zero or less) prints as 0, the same as an
            // empty list would.
            sb.Append(ComboLegs == null ? 0 : ComboLegs.Count);
            sb.Append(", KeepUpToDate:");
            sb.Append(KeepUpToDate);
            sb.Append(", ChartOptions:");
            sb.Append(TagValue.ArrToString(ChartOptions));
            return sb.ToString();
        }
    }
}
