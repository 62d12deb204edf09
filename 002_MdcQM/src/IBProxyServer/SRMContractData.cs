using System;
using System.Collections.Generic;
using System.Text;

namespace IBProxyServer {
    /** <summary>合約詳細內容訊息</summary> */
    public class SRMContractData : SRMBase {
        /** <summary>構造一合約詳細內容, 欄位由呼叫端填入</summary> */
        public SRMContractData(CRMRequestContractData Message) : base(SRMessageType.ContractData, 8) {
            ReqId = Message.ReqId;
        }

        public Int32 ReqId { get; private set; }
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
        public Int32 ConId;
        public Double MinTick;
        public Int32 MdSizeMultiplier;
        public String Multiplier;
        public String OrderTypes;
        public String ValidExchanges;
        public Int32 PriceMagnifier;
        public Int32 UnderConId;
        public String LongName;
        public String PrimaryExch;
        public String ContractMonth;
        public String Industry;
        public String Category;
        public String Subcategory;
        public String TimeZoneId;
        public String TradingHours;
        public String LiquidHours;
        public String EvRule;
        public Double EvMultiplier;
        public List<TagValue> SecIdList;
        public Int32 AggGroup;
        public String UnderSymbol;
        public String UnderSecType;
        public String MarketRuleIds;
        public String RealExpirationDate;

        /// <summary>
        /// Field order is the wire order of message version 8; fields that depend on the server
        /// version are written only when it includes them.
        /// </summary>
        protected override void onMakeByteArray(IBSession sess, List<Byte> ret) {
            IBParamsList.AddParameter(ret, ReqId); // INT:reqId
            IBParamsList.AddParameter(ret, Symbol);
            IBParamsList.AddParameter(ret, SecType);
            IBParamsList.AddParameter(ret, Expiry);
            IBParamsList.AddParameter(ret, Strike);
            IBParamsList.AddParameter(ret, Right);
            IBParamsList.AddParameter(ret, Exchange);
            IBParamsList.AddParameter(ret, Currency);
            IBParamsList.AddParameter(ret, LocalSymbol);
            IBParamsList.AddParameter(ret, MarketName);
            IBParamsList.AddParameter(ret, TradingClass);
            IBParamsList.AddParameter(ret, ConId);
            IBParamsList.AddParameter(ret, MinTick);
            if (sess.ServerVersion >= 110) {
                IBParamsList.AddParameter(ret, MdSizeMultiplier);
            }
            IBParamsList.AddParameter(ret, Multiplier);
            IBParamsList.AddParameter(ret, OrderTypes);
            IBParamsList.AddParameter(ret, ValidExchanges);
            IBParamsList.AddParameter(ret, PriceMagnifier); // v2
            IBParamsList.AddParameter(ret, UnderConId); // v4
            IBParamsList.AddParameter(ret, LongName); // v5
            IBParamsList.AddParameter(ret, PrimaryExch);
            IBParamsList.AddParameter(ret, ContractMonth); // v6
            IBParamsList.AddParameter(ret, Industry);
            IBParamsList.AddParameter(ret, Category);
            IBParamsList.AddParameter(ret, Subcategory);
            IBParamsList.AddParameter(ret, TimeZoneId);
            IBParamsList.AddParameter(ret, TradingHours);
            IBParamsList.AddParameter(ret, LiquidHours);
            IBParamsList.AddParameter(ret, EvRule); // v8
            IBParamsList.AddParameter(ret, EvMultiplier);
            // v7: the count goes before the tag/value pairs
            int count = SecIdList == null ? 0 : SecIdList.Count;
            IBParamsList.AddParameter(ret, count);
            for (int i = 0; i < count; i++) {
                IBParamsList.AddParameter(ret, SecIdList[i].Tag);
                IBParamsList.AddParameter(ret, SecIdList[i].Value);
            }
            if (sess.ServerVersion >= 121) {
                IBParamsList.AddParameter(ret, AggGroup);
            }
            if (sess.ServerVersion >= 122) {
                IBParamsList.AddParameter(ret, UnderSymbol);
                IBParamsList.AddParameter(ret, UnderSecType);
            }
            if (sess.ServerVersion >= 126) {
                IBParamsList.AddParameter(ret, MarketRuleIds);
            }
            if (sess.ServerVersion >= 134) {
                IBParamsList.AddParameter(ret, RealExpirationDate);
            }
        }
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
            ret.Append(", ConId:"); ret.Append(ConId);
            ret.Append(", MinTick:"); ret.Append(MinTick);
            ret.Append(", MdSizeMultiplier:"); ret.Append(MdSizeMultiplier);
            ret.Append(", Multiplier:"); ret.Append(Multiplier);
            ret.Append(", OrderTypes:"); ret.Append(OrderTypes);
            ret.Append(", ValidExchanges:"); ret.Append(ValidExchanges);
            ret.Append(", PriceMagnifier:"); ret.Append(PriceMagnifier);
            ret.Append(", UnderConId:"); ret.Append(UnderConId);
            ret.Append(", LongName:"); ret.Append(LongName);
            ret.Append(", PrimaryExch:"); ret.Append(PrimaryExch);
            ret.Append(", ContractMonth:"); ret.Append(ContractMonth);
            ret.Append(", Industry:"); ret.Append(Industry);
            ret.Append(", Category:"); ret.Append(Category);
            ret.Append(", Subcategory:"); ret.Append(Subcategory);
            ret.Append(", TimeZoneId:"); ret.Append(TimeZoneId);
            ret.Append(", TradingHours:"); ret.Append(TradingHours);
            ret.Append(", LiquidHours:"); ret.Append(LiquidHours);
            ret.Append(", EvRule:"); ret.Append(EvRule);
            ret.Append(", EvMultiplier:"); ret.Append(EvMultiplier);
            ret.Append(", SecIdList:"); ret.Append(TagValue.ArrToString(SecIdList));
            ret.Append(", AggGroup:"); ret.Append(AggGroup);
            ret.Append(", UnderSymbol:"); ret.Append(UnderSymbol);
            ret.Append(", UnderSecType:"); ret.Append(UnderSecType);
            ret.Append(", MarketRuleIds:"); ret.Append(MarketRuleIds);
            ret.Append(", RealExpirationDate:"); ret.Append(RealExpirationDate);
            return ret.ToString();
        }
    }
}
