/*
 * Translates between IB security type codes and CommodityCategory in both directions, and picks
 * which of two symbol strings to use. The two switches mirror each other, so the seven listed
 * codes round-trip without loss. Input outside those seven is not rejected: both directions fall
 * back to the future category or its code.
 */
using System;

namespace MdcQM.Plugin.IB
{
    public class IBToolkit
    {
        public static CommodityCategory IBCategory2CommodityCategory(string IBCategory)
        {
            switch (IBCategory)
            {
                case "STK": return CommodityCategory.Stock;
                case "WAR": return CommodityCategory.StockWarrant;
                case "IND": return CommodityCategory.Index;
                case "OPT": return CommodityCategory.StockOption;
                case "IOPT": return CommodityCategory.IndexOption;
                case "FOP": return CommodityCategory.FutureOption;
                case "FUT": return CommodityCategory.Future;
            }
            // A null or unlisted code, for example "CASH", matches no case (switching on a null
            // string does not throw) and is treated as Future.
            return CommodityCategory.Future;
        }

        public static string CommodityCategory2IBCategory(CommodityCategory Category)
        {
            switch (Category)
            {
                case CommodityCategory.Stock: return "STK";
                case CommodityCategory.StockWarrant: return "WAR";
                case CommodityCategory.Index: return "IND";
                case CommodityCategory.StockOption: return "OPT";
                case CommodityCategory.IndexOption: return "IOPT";
                case CommodityCategory.FutureOption: return "FOP";
                case CommodityCategory.Future: return "FUT";
            }
            // Any category without a case here comes out as "FUT", so converting back yields
            // Future rather than the original category.
            return "FUT";
        }

        public static string GetSymbol(string LocalSymbol, string Symbol)
        {
            // LocalSymbol wins when present. With LocalSymbol "" and Symbol "ABC" the result is
            // "ABC"; with both null it is string.Empty, never null.
            if (!string.IsNullOrEmpty(LocalSymbol))
                return LocalSymbol;
            if (!string.IsNullOrEmpty(Symbol))
                return Symbol;
            return string.Empty;
        }
    }
}
