/*
 * Builds the contract-details reply to a contract-data request. The constructor copies only ReqId
 * from the request, and the caller fills the public fields before the message is serialized.
 * onMakeByteArray writes those values, plus constant zeros or empty strings for every other field
 * the format expects, and adds some fields only for newer server versions. ToString summarizes
 * only the fields the class holds.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace IBProxyServer {
    /** <summary>合約詳細內容訊息</summary> */
    public class SRMContractData : SRMBase {
        /** <summary>構造一合約詳細內容, 欄位由呼叫端填入</summary> */
        public SRMContractData(CRMRequestContractData Message) : base(SRMessageType.ContractData, 8) {
            // Taking ReqId from the request ties this reply, and the SRMContractDataEnd built from
            // the same request, to that request.
            ReqId = Message.ReqId;
        }

        public Int32 ReqId { get; private set; }
        /// <summary>
        /// Unlike ReqId, these public fields can be set or changed by the caller at any time before
        /// serialization.
        /// </summary>
        public String Symbol;
        public String SecType;
        public String Expiry;
        public Double Strike;
        public String Right;
        public String Exchange;
        public String Currency;
        public String LocalSymbol;
        public String MarketName;
        public String TradingClass;
        public String ValidExchanges;

        /// <summary>
        /// Field order is the wire order of message version 8; fields that depend on the server
        /// version are written only when it includes them.
        /// </summary>
        protected override void onMakeByteArray(IBSession sess, List<Byte> ret) {
            // Each call appends one field to ret in turn, so this sequence is the layout the
            // receiver reads by position.
            IBParamsList.AddParameter(ret, ReqId); // INT:reqId
            IBParamsList.AddParameter(ret, Symbol); // STRING:symbol
            IBParamsList.AddParameter(ret, SecType); // STRING:secType
            IBParamsList.AddParameter(ret, Expiry); // STRING:expiry
            IBParamsList.AddParameter(ret, Strike); // DOUBLE:strike
            IBParamsList.AddParameter(ret, Right); // STRING:right
            IBParamsList.AddParameter(ret, Exchange); // STRING:exchange
            IBParamsList.AddParameter(ret, Currency); // STRING:currency
            IBParamsList.AddParameter(ret, LocalSymbol); // STRING:localSymbol
            IBParamsList.AddParameter(ret, MarketName); // STRING:marketName
            IBParamsList.AddParameter(ret, TradingClass); // STRING:tradingClass
            // Fields this class does not keep are written as fixed values: conId and minTick are
            // 0, and the string details are empty.
            IBParamsList.AddParameter(ret, 0); // INT:conId
            IBParamsList.AddParameter(ret, 0); // DOUBLE:minTick
            // Example: at server version 122, mdSizeMultiplier, aggGroup, underSymbol and
            // underSecType are written, but marketRuleIds (126) and realExpirationDate (134) are
            // not. At 109 none of the gated fields appear.
            if (sess.ServerVersion >= 110) {
                IBParamsList.AddParameter(ret, 0); // INT:mdSizeMultiplier
            }
            IBParamsList.AddParameter(ret, ""); // STRING:multiplier
            IBParamsList.AddParameter(ret, ""); // STRING:orderTypes
            // ValidExchanges sits between the constant orderTypes and priceMagnifier fields, so it
            // must stay in this slot even though the fields around it are fixed.
            IBParamsList.AddParameter(ret, ValidExchanges); // STRING:validExchanges
            IBParamsList.AddParameter(ret, 0); // INT:priceMagnifier (v2)
            IBParamsList.AddParameter(ret, 0); // INT:underConId (v4)
            IBParamsList.AddParameter(ret, ""); // STRING:longName (v5)
            IBParamsList.AddParameter(ret, ""); // STRING:primaryExch
            IBParamsList.AddParameter(ret, ""); // STRING:contractMonth (v6)
            IBParamsList.AddParameter(ret, ""); // STRING:industry
            IBParamsList.AddParameter(ret, ""); // STRING:category
            IBParamsList.AddParameter(ret, ""); // STRING:subcategory
            IBParamsList.AddParameter(ret, ""); // STRING:timeZoneId
            IBParamsList.AddParameter(ret, ""); // STRING:tradingHours
            IBParamsList.AddParameter(ret, ""); // STRING:liquidHours
            IBParamsList.AddParameter(ret, ""); // STRING:evRule (v8)
            IBParamsList.AddParameter(ret, 0); // DOUBLE:evMultiplier
            IBParamsList.AddParameter(ret, 0); // INT:secIdListCount (v7), no tag/value pairs follow
            if (sess.ServerVersion >= 121) {
                IBParamsList.AddParameter(ret, 0); // INT:aggGroup
            }
            if (sess.ServerVersion >= 122) {
                IBParamsList.AddParameter(ret, ""); // STRING:underSymbol
                IBParamsList.AddParameter(ret, ""); // STRING:underSecType
            }
            if (sess.ServerVersion >= 126) {
                IBParamsList.AddParameter(ret, ""); // STRING:marketRuleIds
            }
            if (sess.ServerVersion >= 134) {
                IBParamsList.AddParameter(ret, ""); // STRING:realExpirationDate
            }
        }
        /// <summary>
        /// Lists ReqId and the caller-set fields only; the constant fields written to the wire do
        /// not appear here.
        /// </summary>
        public override String ToString() {
            StringBuilder ret = new StringBuilder();
            ret.Append(base.ToString());
            ret.Append(", ReqId:"); ret.Append(ReqId);
            ret.Append(", Symbol:"); ret.Append(Symbol);
            ret.Append(", SecType:"); ret.Append(SecType);
            ret.Append(", Expiry:"); ret.Append(Expiry);
            ret.Append(", Strike:"); ret.Append(Strike);
            ret.Append(", Right:"); ret.Append(Right);
            ret.Append(", Exchange:"); ret.Append(Exchange);
            ret.Append(", Currency:"); ret.Append(Currency);
            ret.Append(", LocalSymbol:"); ret.Append(LocalSymbol);
            ret.Append(", MarketName:"); ret.Append(MarketName);
            ret.Append(", TradingClass:"); ret.Append(TradingClass);
            ret.Append(", ValidExchanges:"); ret.Append(ValidExchanges);
            return ret.ToString();
        }
    }
}
