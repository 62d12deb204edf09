/*
 * Reads one contract's thirteen fields from an IBSession in a fixed order and keeps them as
 * read-only properties. ToString turns them back into a single name:value line. Building an
 * instance uses up those fields from the session's stream, so it must be called exactly where the
 * contract's fields begin.
 */
using System;

namespace IBProxyServer {
    /** <summary>客戶端訊息內的合約欄位</summary> */
    public class CRContract {
        /// <summary>
        /// Reads the contract fields in wire order: conId, symbol, secType, expiry, strike, right,
        /// multiplier, exchange, primaryExch, currency, localSymbol, tradingClass, includeExpired.
        /// </summary>
        internal CRContract(IBSession parent) {
            // Each Read call takes the next field from the session, so the order of these lines is
            // the order on the wire. Moving one line would shift every later field into the wrong
            // property, for example symbol text landing in SecType.
            ConId = parent.ReadInt();
            Symbol = parent.ReadString();
            SecType = parent.ReadString();
            Expiry = parent.ReadString();
            Strike = parent.ReadDouble();
            Right = parent.ReadString();
            Multiplier = parent.ReadString();
            Exchange = parent.ReadString();
            PrimaryExch = parent.ReadString();
            Currency = parent.ReadString();
            LocalSymbol = parent.ReadString();
            TradingClass = parent.ReadString();
            IncludeExpired = parent.ReadBool();
        }

        /// <summary>
        /// Setters are private, so after construction the values stay exactly as they were read
        /// from the stream.
        /// </summary>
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

        public override string ToString() {
            return String.Format(
                "ConId:{0}, Symbol:{1}, SecType:{2}, Expiry:{3}, Strike:{4}, Right:{5}, Multiplier:{6}, Exchange:{7}, PrimaryExch:{8}, Currency:{9}, LocalSymbol:{10}, TradingClass:{11}, IncludeExpired:{12}",
                ConId, Symbol, SecType, Expiry, Strike, Right, Multiplier, Exchange, PrimaryExch, Currency, LocalSymbol, TradingClass, IncludeExpired
            );
        }
    }
}
