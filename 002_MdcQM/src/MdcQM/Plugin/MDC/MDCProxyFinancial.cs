/*
 * FinancialCache keeps one profile's commodity table, exchange-root currencies and exchange-name
 * mappings, and saves each to its own text file in the profile's data folder. The commodity table
 * is replaced as a whole on every commodity response and changed in place by commodity change
 * events. The currency map is rebuilt by responses, while the exchange mappings are filled only by
 * LoadExchMappings. The conversion helpers turn MDC commodities into local Commodity objects, and
 * FindSymbol returns search results converted back to local exchange and currency names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static MdcQM.LogCenter;

namespace MdcQM.Plugin.MDC
{
    public partial class MDCProxy : MdcCSApi.MdcSession, IProxy, IRemoteQuotationRequest
    {
        /// <summary>
        /// 期貨快取類別
        /// </summary>
        public class FinancialCache
        {
            public FinancialCache(string profileKey, string basePath)
            {
                BasePath = basePath;
                ProfileKey = profileKey;
                filenameCommoditys_ = System.IO.Path.Combine(basePath, "Commoditys.dat");
                filenameExchRootCurrencys_ = System.IO.Path.Combine(basePath, "ExchRootCurrencys.dat");
                filenameExchMappings_ = System.IO.Path.Combine(basePath, "ExchMappings.dat");

                // A failure to create the folder is ignored; the later file reads and writes then
                // fail inside their own catch blocks.
                try
                {
                    System.IO.Directory.CreateDirectory(basePath);
                }
                catch { }
            }

            public string ProfileKey { get; private set; }

            public string BasePath { get; private set; }

            // /////////////////////////////////////////////////
            #region 我方商品資訊服務

            private void WriteLog(LogState logState, string logString)
            {
                LogCenter.Log.Append(logState, ProfileKey, logString);
            }

            private string filenameCommoditys_;

            private Dictionary<string, Commodity> Commoditys_;
            /// <summary>
            /// The lock for Commoditys_, whose table is replaced by each commodity response.
            /// </summary>
            private object CommLock = new object();

            /// <summary>
            /// The currency map is built and assigned first because FromMDC calls GetCurrency,
            /// which reads ExchRootCurrencys_. In the currency map a repeated "exchange|root" keeps
            /// its first value; in the commodity table a repeated "exchange\tcode" keeps its last.
            /// Each continuous code whose current contract is in the new table then gets a copy
            /// stored under the continuous code, with expiry 0. The finished table is swapped in
            /// under CommLock.
            /// </summary>
            public void onCommodityResponse(UInt32 RequestId, MdcCSApi.CommodityResponse Response, MdcCSApi.ContinuousCode[] Continuous)
            {
                {
                    Dictionary<string, string> newRC = new Dictionary<string,string>();
                    foreach (MdcCSApi.MdcmCommodityRoot root in Response.CommodityRoots)
                    {
                        string key = string.Format("{0}|{1}", root.ExchangeAbbr, root.Abbr);
                        try
                        {
                            newRC.Add(key, root.Currency);
                        }
                        catch { }
                    }
                    ExchRootCurrencys_ = newRC;
                }
                {
                    Dictionary<string, Commodity> newCC = new Dictionary<string, Commodity>();
                    foreach (MdcCSApi.Commodity comm in Response.Commoditys)
                    {
                        string key = string.Format("{0}\t{1}", comm.ExchangeAbbr, comm.Code);
                        try
                        {
                            newCC[key] = FromMDC(comm);
                        }
                        catch { }
                    }
                    foreach (MdcCSApi.ContinuousCode cont in Continuous)
                    {
                        Commodity comm;
                        if (newCC.TryGetValue(string.Format("{0}\t{1}", cont.ExchangeAbbr, cont.NowRefCode), out comm))
                        {
                            string key = string.Format("{0}\t{1}", cont.ExchangeAbbr, cont.CommodityCode);
                            try
                            {
                                string name = cont.CommodityName;
                                // Removes an 8-character "(...)" suffix. For example,
                                // "ABC(123456)" has length 11; index 3 is '(' and the last
                                // character is ')', so the name becomes "ABC".
                                if (name.Length > 8 && name[name.Length - 8] == '(' && name[name.Length - 1] == ')')
                                {
                                    name = cont.CommodityName.Substring(0, cont.CommodityName.Length - 8);
                                }
                                newCC[key] = Clone(comm, cont.CommodityCode, name);
                            }
                            catch
                            { }
                            
                        }
                    }
                    lock (CommLock)
                        Commoditys_ = newCC;
                }
            }

            /// <summary>
            /// Ignored until a table exists, whether from a response or from the file. Create adds
            /// a new entry, and a duplicate key makes Add throw, which is swallowed. Update changes
            /// nothing. Delete removes the entry by "exchange\tcode".
            /// </summary>
            public void onCommodityChange(MdcCSApi.Commodity Commodity, MdcCSApi.CommodityMethod Method)
            {
                switch (Method)
                {
                    case MdcCSApi.CommodityMethod.Create:
                        if (Commoditys_ != null)
                        {
                            try
                            {
                                lock (CommLock)
                                    Commoditys_.Add(string.Format("{0}\t{1}", Commodity.ExchangeAbbr, Commodity.Code), FromMDC(Commodity));
                            }
                            catch { }
                        }
                        break;

                    case MdcCSApi.CommodityMethod.Update:
                        break;

                    case MdcCSApi.CommodityMethod.Delete:
                        if (Commoditys_ != null)
                        {
                            try
                            {
                                lock (CommLock)
                                    Commoditys_.Remove(string.Format("{0}\t{1}", Commodity.ExchangeAbbr, Commodity.Code));
                            }
                            catch { }
                        }
                        break;
                }
            }

            /// <summary>
            /// Each loader acts only when its data is still null, so calling Load again keeps what
            /// is already in memory.
            /// </summary>
            public void Load()
            {
                LoadCommoditys();
                LoadExchRootCurrencys();
                LoadExchMappings();
            }

            public void Save()
            {
                SaveCommoditys();
                SaveExchRootCurrencys();
                SaveExchMappings();
            }

            public bool IsEmptyCommoditys()
            {
                if (Commoditys_ == null) return true;
                if (Commoditys_.Count == 0) return true;
                return false;
            }

            /// <summary>
            /// Writes one line per commodity through Commodity.ToString; LoadCommoditys reads each
            /// line back through the Commodity(string) constructor, so the two formats have to stay
            /// in step.
            /// </summary>
            private void SaveCommoditys()
            {
                try
                {
                    if (Commoditys_ != null)
                    {
                        WriteLog(LogState.Information, string.Format("儲存快取商品資訊, 共計 {0} 筆", Commoditys_.Count));
                        List<string> lines = new List<string>(Commoditys_.Count);
                        lock (CommLock)
                        {
                            foreach (var comm in Commoditys_)
                            {
                                lines.Add(comm.Value.ToString());
                            }
                        }
                        System.IO.File.WriteAllLines(filenameCommoditys_, lines, Encoding.UTF8);
                    }
                }
                catch { }
            }

            private void LoadCommoditys()
            {
                try
                {
                    if (Commoditys_ == null)
                    {
                        WriteLog(LogState.Information, "載入快取商品資訊中...");
                        if (System.IO.File.Exists(filenameCommoditys_))
                        {
                            DateTime writeTime = System.IO.File.GetLastWriteTime(filenameCommoditys_);
                            // A file last written more than 60 minutes ago is deleted. The table
                            // then stays null and a server download is needed.
                            if ((DateTime.Now - writeTime).TotalMinutes > 60)
                            {
                                System.IO.File.Delete(filenameCommoditys_);
                            }
                        }
                        if (System.IO.File.Exists(filenameCommoditys_))
                        {
                            string[] lines = System.IO.File.ReadAllLines(filenameCommoditys_, Encoding.UTF8);
                            Dictionary<string, Commodity> list = new Dictionary<string, Commodity>();
                            foreach (string line in lines)
                            {
                                if (!string.IsNullOrWhiteSpace(line))
                                {
                                    Commodity comm = new Commodity(line);
                                    string key = string.Format("{0}\t{1}", comm.Exchange, comm.Code);
                                    // A repeated key in the file makes Add throw, so the whole
                                    // load is discarded and logged as an error, leaving the table
                                    // null.
                                    list.Add(key, comm);
                                }
                            }
                            Commoditys_ = list;
                            WriteLog(LogState.Information, string.Format("載入快取商品資訊成功, 商品數量:{0}", list.Count));
                        }
                        else
                        {
                            WriteLog(LogState.Information, "無快取商品資訊! 待本地服務需要時, 再向伺服器要求下載");
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(LogState.Error, string.Format("載入快取商品資訊失敗! 原因:{0}", ex.Message));
                }
            }

            /// <summary>
            /// "*" matches any exchange or any symbol; otherwise the exchange must equal the MDC
            /// name that ExchMC2MDC maps it to, and the code must contain Symbol. Collection stops
            /// once LimitCount matches are found, and each match goes through ToMC. Returns null,
            /// not an empty array, when no table exists.
            /// </summary>
            public Commodity[] FindSymbol(string Exchange, string Symbol, CommodityCategory Category, int LimitCount = 5000)
            {
                if (Commoditys_ != null)
                {
                    string exch = ExchMC2MDC(Exchange);
                    List<Commodity> list = new List<Commodity>();
                    lock (CommLock)
                    {
                        foreach (Commodity comm in Commoditys_.Values)
                        {
                            if (comm.Category == Category)
                            {
                                if (exch == "*" || exch == comm.Exchange)
                                {
                                    if (Symbol == "*" || comm.Code.IndexOf(Symbol) != -1)
                                    {
                                        list.Add(ToMC(comm));
                                        if (list.Count >= LimitCount)
                                            break;
                                    }
                                }
                            }
                        }
                    }
                    return list.ToArray();
                }
                return null;
            }

            #endregion 我方商品資訊服務

            // /////////////////////////////////////////////////
            #region 我方貨幣資訊服務

            private Dictionary<string, string> ExchRootCurrencys_;
            private string filenameExchRootCurrencys_;

            private void SaveExchRootCurrencys()
            {
                try
                {
                    if (ExchRootCurrencys_ != null)
                    {
                        List<string> lines;
                        lock (ExchRootCurrencys_)
                        {
                            lines = new List<string>(ExchRootCurrencys_.Count);
                            foreach (var kv in ExchRootCurrencys_)
                            {
                                // Stored as "exchange|root,currency"; the loader below splits each
                                // line on ',' and keeps only lines with exactly two fields.
                                lines.Add(string.Format("{0},{1}", kv.Key, kv.Value));
                            }
                            System.IO.File.WriteAllLines(filenameExchRootCurrencys_, lines);
                        }
                    }
                }
                catch { }
            }

            private void LoadExchRootCurrencys()
            {
                try
                {
                    if (ExchRootCurrencys_ == null)
                    {
                        if (System.IO.File.Exists(filenameExchRootCurrencys_))
                        {
                            string[] lines = System.IO.File.ReadAllLines(filenameExchRootCurrencys_);
                            Dictionary<string, string> exCur = new Dictionary<string, string>();
                            foreach (string line in lines)
                            {
                                string[] cols = line.Split(',');
                                if (cols.Length == 2)
                                {
                                    // A repeated key throws, and the outer catch then discards the
                                    // whole file, leaving the map null.
                                    exCur.Add(cols[0], cols[1]);
                                }
                            }
                            ExchRootCurrencys_ = exCur;
                        }
                    }
                }
                catch { }
            }

            /// <summary>
            /// Looks up "exchange|root" and falls back to "TWD". The map has to be set first;
            /// onCommodityResponse sets it before any FromMDC call.
            /// </summary>
            public string GetCurrency(MdcCSApi.Commodity comm)
            {
                string key = string.Format("{0}|{1}", comm.ExchangeAbbr, comm.CommRootAbbr);
                string value;
                if (ExchRootCurrencys_.TryGetValue(key, out value))
                {
                    return value;
                }
                return "TWD";
            }

            #endregion 我方貨幣資訊服務

            #region 我方交易所資訊服務

            private Dictionary<string, ExchMappingsItem> MDCExchMappings_;
            private Dictionary<string, ExchMappingsItem> MCExchMappings_;
            private string filenameExchMappings_;

            /// <summary>
            /// One "MDC name,local name" pair. A line with fewer than two comma-separated fields
            /// makes the constructor throw, and LoadExchMappings skips that line.
            /// </summary>
            public class ExchMappingsItem
            {
                public string ExchMDC;
                public string ExchMC;
                public ExchMappingsItem(string line)
                {
                    string[] cols = line.Split(',');
                    ExchMDC = cols[0];
                    ExchMC = cols[1];
                }
                public override string ToString()
                {
                    return string.Format("{0},{1}", ExchMDC, ExchMC);
                }
            }

            private void SaveExchMappings()
            {
                try
                {
                    if (MDCExchMappings_ != null)
                    {
                        List<string> lines;
                        lock (MDCExchMappings_)
                        {
                            lines = new List<string>(MDCExchMappings_.Count);
                            foreach (var kv in MDCExchMappings_)
                            {
                                lines.Add(kv.Value.ToString());
                            }
                            System.IO.File.WriteAllLines(filenameExchMappings_, lines);
                        }
                    }
                }
                catch { }
            }

            private void LoadExchMappings()
            {
                try
                {
                    if (MDCExchMappings_ == null)
                    {
                        if (System.IO.File.Exists(filenameExchMappings_))
                        {
                            string[] lines = System.IO.File.ReadAllLines(filenameExchMappings_);
                            Dictionary<string, ExchMappingsItem> _MDCExchMappings = new Dictionary<string, ExchMappingsItem>();
                            Dictionary<string, ExchMappingsItem> _MCExchMappings = new Dictionary<string, ExchMappingsItem>();
                            foreach (string line in lines)
                            {
                                try
                                {
                                    ExchMappingsItem item = new ExchMappingsItem(line);
                                    // If the MDC name is new but the local name repeats, the item
                                    // stays in the MDC map only, because the second Add throws
                                    // after the first has succeeded.
                                    _MDCExchMappings.Add(item.ExchMDC, item);
                                    _MCExchMappings.Add(item.ExchMC, item);
                                }
                                catch { }
                            }
                            MDCExchMappings_ = _MDCExchMappings;
                            MCExchMappings_ = _MCExchMappings;
                        }
                    }
                }
                catch { }
            }

            public ExchMappingsItem FindExchByMDC(string ExchMDC)
            {
                if (MDCExchMappings_ != null)
                {
                    lock (MDCExchMappings_)
                    {
                        ExchMappingsItem item;
                        if (MDCExchMappings_.TryGetValue(ExchMDC, out item))
                        {
                            return item;
                        }
                    }
                }
                return null;
            }

            public string ExchMDC2MC(string ExchMDC)
            {
                var item = FindExchByMDC(ExchMDC);
                if (item != null)
                {
                    return item.ExchMC;
                }
                // With no mapping the name passes through unchanged, and ExchMC2MDC below does the
                // same.
                return ExchMDC; // 盡量不轉換
            }

            public ExchMappingsItem FindExchByMC(string ExchMC)
            {
                if (MCExchMappings_ != null)
                {
                    lock (MCExchMappings_)
                    {
                        ExchMappingsItem item;
                        if (MCExchMappings_.TryGetValue(ExchMC, out item))
                        {
                            return item;
                        }
                    }
                }
                return null;
            }

            public string ExchMC2MDC(string ExchMC)
            {
                var item = FindExchByMC(ExchMC);
                if (item != null)
                {
                    return item.ExchMDC;
                }
                return ExchMC; // 盡量不轉換
            }

            #endregion 我方交易所資訊服務

            // /////////////////////////////////////////////////
            #region MDC 欄位與本地提供者欄位轉換

            public string CurrencyFromMDC(string currency)
            {
                switch (currency)
                {
                    case "NTD": return "TWD";
                    case "CHN": return "CHY";
                }
                return currency;
            }

            /// <summary>
            /// Any MDC category not listed here falls back to Future.
            /// </summary>
            public CommodityCategory CategoryFromMDC(MdcCSApi.CommodityCategory cate)
            {
                CommodityCategory res = CommodityCategory.Future;
                switch (cate)
                {
                    case MdcCSApi.CommodityCategory.STKC:
                        res = CommodityCategory.Stock;
                        break;
                    case MdcCSApi.CommodityCategory.STKCWTC:
                        res = CommodityCategory.StockWarrant;
                        break;
                    case MdcCSApi.CommodityCategory.SIDXC:
                        res = CommodityCategory.Index;
                        break;
                    case MdcCSApi.CommodityCategory.SSTCO:
                        res = CommodityCategory.StockOption;
                        break;
                    case MdcCSApi.CommodityCategory.SIDXO:
                        res = CommodityCategory.IndexOption;
                        break;
                    case MdcCSApi.CommodityCategory.FFUTC:
                    case MdcCSApi.CommodityCategory.FIDXC:
                    case MdcCSApi.CommodityCategory.FSTKC:
                    case MdcCSApi.CommodityCategory.FCURC:
                    case MdcCSApi.CommodityCategory.FINTC:
                        res = CommodityCategory.Future;
                        break;
                    case MdcCSApi.CommodityCategory.FQEF:
                    case MdcCSApi.CommodityCategory.FQSTK:
                        res = CommodityCategory.FutureOption;
                        break;
                }
                return res;
            }

            public Commodity FromMDC(MdcCSApi.Commodity comm)
            {
                string side = null;
                // Call is checked before Put; a commodity with neither flag gets a null side.
                if ((comm.CategoryCondition & MdcCSApi.CommodityCondition.Call) == MdcCSApi.CommodityCondition.Call)
                    side = "C";
                else if ((comm.CategoryCondition & MdcCSApi.CommodityCondition.Put) == MdcCSApi.CommodityCondition.Put)
                    side = "P";

                // Expiry is packed as the integer Year*10000 + Month*100 + Day (digits YYYYMMDD),
                // and an unset DateTime.MinValue becomes 0.
                return new Commodity(comm.ExchangeAbbr, comm.CommRootAbbr, comm.Code, comm.Name, side, comm.StrikePrice,
                    (comm.ExpireDate == DateTime.MinValue) ? 0 : comm.ExpireDate.Year * 10000 + comm.ExpireDate.Month * 100 + comm.ExpireDate.Day,
                    GetCurrency(comm),
                    CategoryFromMDC(comm.Category));
            }

            public Commodity Clone(Commodity comm, string code, string name)
            {
                // Used for continuous codes: it keeps the underlying contract's exchange, root,
                // side, strike, currency and category under the new code and name, with expiry 0.
                return new Commodity(comm.Exchange, comm.Root, code, name, comm.Side, comm.Strike, 0, comm.Currency, comm.Category);
            }

            /// <summary>
            /// For stocks and warrants the code is also used as the root. The exchange and currency
            /// are translated to local names.
            /// </summary>
            public Commodity ToMC(Commodity comm)
            {
                string root = comm.Root;
                switch (comm.Category)
                {
                    case CommodityCategory.Stock:
                    case CommodityCategory.StockWarrant:
                        root = comm.Code;
                        break;
                }

                return new Commodity(ExchMDC2MC(comm.Exchange), root, comm.Code, comm.Name,
                    comm.Side, comm.Strike, comm.Expiry, CurrencyFromMDC(comm.Currency), comm.Category);
            }
            #endregion MDC 欄位與本地提供者欄位轉換
        }
    }
}
