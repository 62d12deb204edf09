/*
 * Serves live quote values to DDE clients through a DdemlServer registered under the profile's
 * service name. A client starts an advise with a Topic of the form Exch.Symbol and an Item such as
 * Deal.LastPrice. OnStartAdvise parses both and looks the Item up in a static column table. It
 * then files a per-Topic/Item sub-item under a per-symbol subscription table that is handed to a
 * BackgroundWork. QueueAdd caches the bytes for a Topic/Item and wakes a dedicated STA thread,
 * which calls Advise; the server's OnAdvise then reads the same cache back. Start creates that
 * thread, and Stop signals it, waits for it and unsubscribes every table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Drawing;

using System.Windows.Forms;

using static MdcQM.ProfileCenter;
using static MdcQM.LogCenter;

using MdcCSApi;
using NDde.Foundation.Server;
using NDde;


namespace MdcQM.Plugin.DDE
{
    #region -- class DDEProxy --

    /// <summary>
    /// The nested DDEServer only forwards the library's advise callbacks to this proxy. When the
    /// proxy's OnAdvise yields null, it falls back to the base class, so a cache miss or a non-text
    /// format is left to the library.
    /// </summary>
    class DDEProxy : IProxy, IBackgroundListener
    {
        // DDE 服務
        public class DDEServer : DdemlServer
        {           
            // 代理物件
            private DDEProxy Proxy_;

            // 建構
            public DDEServer(DDEProxy proxy)
            {
                // 指初 代理物件
                this.Proxy_ = proxy;
            }

            // 覆寫 OnStartAdvise
            protected override bool OnStartAdvise(DdemlConversation conversation, string item, int format)
            {                
                // 轉交代理物件
                return this.Proxy_.OnStartAdvise(conversation, item, format);
            }
            
            // 覆寫 OnStopAdvise
            protected override void OnStopAdvise(DdemlConversation conversation, string item)
            {                
                // 轉交代理物件
                this.Proxy_.OnStopAdvise(conversation, item);
            }

            // 覆寫 OnAdvise
            protected override byte[] OnAdvise( string topic, string item, int format)
            {
                // 取得資料
                byte[] reply = Proxy_.OnAdvise(topic, item, format);
                
                // null 表示交給 系統處理
                if (reply != null)
                {
                    // 有更新快取時, 直接回傳
                    return reply;
                }

                // 不然, 交給 系統處理
                return base.OnAdvise(topic, item, format);
            }

        } //# end class DDEServer

        // 佇列物件
        internal class QueueItem
        {
            /// <summary>
            /// Topic and Item are kept exactly as given to QueueAdd. The advise thread passes them
            /// unchanged to Advise, so they still match the request cache key.
            /// </summary>
            public string Topic;
            public string Item;
            public QueueItem(string topic, string item)
            {
                this.Topic = topic;
                this.Item = item;
            }

        } // # end class QueueItem


        // - 自訂 -




        // 欄位存取
        public class DDEApi
        {
            /// <summary>
            /// Exact, case-sensitive lookup in the mapping built by the static constructor.
            /// 'Deal.LastPrice' finds column 202, while 'deal.lastprice' finds nothing and column
            /// comes back null.
            /// </summary>
            public static bool FindColumn(string item, out DdeMdcColumn column)
            {
                return DdeMdcColumnMapping_.TryGetValue(item, out column);
            }

            /// <summary>
            /// Turns one column of a quote into text. The hundreds digit of column.Index picks the
            /// group, the group's flag set must contain column.Flag, and the exact Index picks the
            /// field. A null quote gives '?', a missing flag gives an empty string, and an Index
            /// with no field in its group gives '?'.
            /// </summary>
            public static string GetColumnString(Mdcs_Quotation LastQuot, DdeMdcColumn column)
            {
                // The null check comes first, so a caller that has no quote yet gets '?' for every
                // column instead of an exception.
                if (LastQuot != null)
                {
                    // Integer division keeps only the group digit: 213 / 100 = 2 selects Deal, and
                    // 340 / 100 = 3 selects Depth. An Index below 100 or at 400 and above reaches
                    // default.
                    switch (column.Index / 100)
                    {
                        case 1: // # Basic Column
                            // Flag is stored as long and cast back to this group's enum before the
                            // bit test. For example, Index 104 tests
                            // QuotColumnBasic.SettlementPrice and reads SettlementPrice only if
                            // that bit is present; otherwise the field is not read and an empty
                            // string is returned.
                            return (LastQuot.Basic._flag.IsExistSome((QuotColumnBasic)column.Flag)) ? (column.Index) switch
                            {
                                100 => LastQuot.Basic.TsState.ToString(),
                                101 => LastQuot.Basic.TradingDay.ToString(),
                                102 => LastQuot.Basic.UpperLimitPrice.ToString(),
                                103 => LastQuot.Basic.LowerLimitPrice.ToString(),
                                104 => LastQuot.Basic.SettlementPrice.ToString(),
                                105 => LastQuot.Basic.PreSettlementPrice.ToString(),
                                106 => LastQuot.Basic.PreClosePrice.ToString(),
                                107 => LastQuot.Basic.PreOpenInterest.ToString(),
                                108 => LastQuot.Basic.TsKind.ToString(),
                                109 => LastQuot.Basic.ClosePrice.ToString(),
                                110 => LastQuot.Basic.ReferencePrice.ToString(),
                                _ => "?"
                            } : string.Empty;
                        case 2: // # Deal Column
                            // Same pattern for the Deal group. For example, Index 208 tests the
                            // QuotColumnDeal.Volume flag and then returns Deal.Volume as text.
                            return (LastQuot.Deal._flag.IsExistSome((QuotColumnDeal)column.Flag)) ? (column.Index) switch
                            {
                                200 => LastQuot.Deal.Date.ToString(),
                                201 => LastQuot.Deal.Time.ToString(),
                                202 => LastQuot.Deal.LastPrice.ToString(),
                                203 => LastQuot.Deal.OpenPrice.ToString(),
                                204 => LastQuot.Deal.Amount.ToString(),
                                205 => LastQuot.Deal.TotalAmount.ToString(),
                                206 => LastQuot.Deal.HighestPrice.ToString(),
                                207 => LastQuot.Deal.LowestPrice.ToString(),
                                208 => LastQuot.Deal.Volume.ToString(),
                                209 => LastQuot.Deal.TotalVolume.ToString(),
                                210 => LastQuot.Deal.OpenInterest.ToString(),
                                211 => LastQuot.Deal.OutStandingVolume.ToString(),
                                212 => LastQuot.Deal.PriceInDepth.ToString(),
                                213 => LastQuot.Deal.BidPrice.ToString(),
                                214 => LastQuot.Deal.AskPrice.ToString(),
                                215 => LastQuot.Deal.BidVolume.ToString(),
                                216 => LastQuot.Deal.AskVolume.ToString(),
                                217 => LastQuot.Deal.TradeCondition.ToString(),
                                _ => "?"
                            } : string.Empty;
                        // Depth columns are the level 2 set. Date and Time sit at 300 and 301,
                        // ahead of the book levels.
                        case 3: // # Depth Column
                            // Book levels run in blocks of four from 302. Level n uses 302 + 4 ×
                            // (n − 1) for BidPrice, then +1 AskPrice, +2 BidVolume and +3
                            // AskVolume. Level 5 gives 318 to 321, and level 20 gives 378 to 381.
                            return (LastQuot.Depth._flag.IsExistSome((QuotColumnDepth)column.Flag)) ? (column.Index) switch
                            {
                                300 => LastQuot.Depth.Date.ToString(),
                                301 => LastQuot.Depth.Time.ToString(),
                                302 => LastQuot.Depth.BidPrice1.ToString(),
                                303 => LastQuot.Depth.AskPrice1.ToString(),
                                304 => LastQuot.Depth.BidVolume1.ToString(),
                                305 => LastQuot.Depth.AskVolume1.ToString(),
                                306 => LastQuot.Depth.BidPrice2.ToString(),
                                307 => LastQuot.Depth.AskPrice2.ToString(),
                                308 => LastQuot.Depth.BidVolume2.ToString(),
                                309 => LastQuot.Depth.AskVolume2.ToString(),
                                310 => LastQuot.Depth.BidPrice3.ToString(),
                                311 => LastQuot.Depth.AskPrice3.ToString(),
                                312 => LastQuot.Depth.BidVolume3.ToString(),
                                313 => LastQuot.Depth.AskVolume3.ToString(),
                                314 => LastQuot.Depth.BidPrice4.ToString(),
                                315 => LastQuot.Depth.AskPrice4.ToString(),
                                316 => LastQuot.Depth.BidVolume4.ToString(),
                                317 => LastQuot.Depth.AskVolume4.ToString(),
                                318 => LastQuot.Depth.BidPrice5.ToString(),
                                319 => LastQuot.Depth.AskPrice5.ToString(),
                                320 => LastQuot.Depth.BidVolume5.ToString(),
                                321 => LastQuot.Depth.AskVolume5.ToString(),
                                322 => LastQuot.Depth.BidPrice6.ToString(),
                                323 => LastQuot.Depth.AskPrice6.ToString(),
                                324 => LastQuot.Depth.BidVolume6.ToString(),
                                325 => LastQuot.Depth.AskVolume6.ToString(),
                                326 => LastQuot.Depth.BidPrice7.ToString(),
                                327 => LastQuot.Depth.AskPrice7.ToString(),
                                328 => LastQuot.Depth.BidVolume7.ToString(),
                                329 => LastQuot.Depth.AskVolume7.ToString(),
                                330 => LastQuot.Depth.BidPrice8.ToString(),
                                331 => LastQuot.Depth.AskPrice8.ToString(),
                                332 => LastQuot.Depth.BidVolume8.ToString(),
                                333 => LastQuot.Depth.AskVolume8.ToString(),
                                334 => LastQuot.Depth.BidPrice9.ToString(),
                                335 => LastQuot.Depth.AskPrice9.ToString(),
                                336 => LastQuot.Depth.BidVolume9.ToString(),
                                337 => LastQuot.Depth.AskVolume9.ToString(),
                                338 => LastQuot.Depth.BidPrice10.ToString(),
                                339 => LastQuot.Depth.AskPrice10.ToString(),
                                340 => LastQuot.Depth.BidVolume10.ToString(),
                                341 => LastQuot.Depth.AskVolume10.ToString(),
                                342 => LastQuot.Depth.BidPrice11.ToString(),
                                343 => LastQuot.Depth.AskPrice11.ToString(),
                                344 => LastQuot.Depth.BidVolume11.ToString(),
                                345 => LastQuot.Depth.AskVolume11.ToString(),
                                346 => LastQuot.Depth.BidPrice12.ToString(),
                                347 => LastQuot.Depth.AskPrice12.ToString(),
                                348 => LastQuot.Depth.BidVolume12.ToString(),
                                349 => LastQuot.Depth.AskVolume12.ToString(),
                                350 => LastQuot.Depth.BidPrice13.ToString(),
                                351 => LastQuot.Depth.AskPrice13.ToString(),
                                352 => LastQuot.Depth.BidVolume13.ToString(),
                                353 => LastQuot.Depth.AskVolume13.ToString(),
                                354 => LastQuot.Depth.BidPrice14.ToString(),
                                355 => LastQuot.Depth.AskPrice14.ToString(),
                                356 => LastQuot.Depth.BidVolume14.ToString(),
                                357 => LastQuot.Depth.AskVolume14.ToString(),
                                358 => LastQuot.Depth.BidPrice15.ToString(),
                                359 => LastQuot.Depth.AskPrice15.ToString(),
                                360 => LastQuot.Depth.BidVolume15.ToString(),
                                361 => LastQuot.Depth.AskVolume15.ToString(),
                                362 => LastQuot.Depth.BidPrice16.ToString(),
                                363 => LastQuot.Depth.AskPrice16.ToString(),
                                364 => LastQuot.Depth.BidVolume16.ToString(),
                                365 => LastQuot.Depth.AskVolume16.ToString(),
                                366 => LastQuot.Depth.BidPrice17.ToString(),
                                367 => LastQuot.Depth.AskPrice17.ToString(),
                                368 => LastQuot.Depth.BidVolume17.ToString(),
                                369 => LastQuot.Depth.AskVolume17.ToString(),
                                370 => LastQuot.Depth.BidPrice18.ToString(),
                                371 => LastQuot.Depth.AskPrice18.ToString(),
                                372 => LastQuot.Depth.BidVolume18.ToString(),
                                373 => LastQuot.Depth.AskVolume18.ToString(),
                                374 => LastQuot.Depth.BidPrice19.ToString(),
                                375 => LastQuot.Depth.AskPrice19.ToString(),
                                376 => LastQuot.Depth.BidVolume19.ToString(),
                                377 => LastQuot.Depth.AskVolume19.ToString(),
                                378 => LastQuot.Depth.BidPrice20.ToString(),
                                379 => LastQuot.Depth.AskPrice20.ToString(),
                                380 => LastQuot.Depth.BidVolume20.ToString(),
                                381 => LastQuot.Depth.AskVolume20.ToString(),
                                _ => "?"
                            } : string.Empty;

                        // Reached only for an Index outside 100 to 399. Every entry in the static
                        // table lies between 100 and 381.
                        default:
                            return "?";
                    } //# end switch column.Index 
                    
                } //# end if LastQuot != null
                else
                {
                    //# 無資料回應 ??
                    return "?";
                }
                 
            } //# end public static string GetColumnString

        } // # end class DDEApi

        // DDE 欄位
        public class DdeMdcColumn
        {
            /// <summary>
            /// All four properties have private setters, so a column can't change after
            /// construction. Level decides which subscription table OnStartAdvise uses: Basic and
            /// Deal entries have 1, Depth entries have 2.
            /// </summary>
            public DdeMdcColumn(int index, string name, long flag, int level)
            {
                this.Index = index;
                this.Name = name;
                this.Flag = flag;
                this.Level = level;
            }

            // Columns 代號, 100 的群, 1 就是 Basic, 以此類推
            public int Index { get; private set; }

            // Column 內容, 例 Basic.TsState, 大小寫有效
            public string Name { get; private set; }

            // 欄位旗標
            public long Flag { get; private set; }

            // 層級, 1=L1, 2=L2
            public int Level { get; private set; }
        }

        // Index 準則, 前一碼表示 欄群組, 後兩碼表示 欄群組的某欄
        private static DdeMdcColumn[] DdeMdcColumns_ = new DdeMdcColumn[]{
            // - Basic - 
            new DdeMdcColumn(100, "Basic.TsState", (long)QuotColumnBasic.TsState, 1),
            new DdeMdcColumn(101, "Basic.TradingDay", (long)QuotColumnBasic.TradingDay, 1),
            new DdeMdcColumn(102, "Basic.UpperLimitPrice", (long)QuotColumnBasic.UpperLimitPrice, 1),
            new DdeMdcColumn(103, "Basic.LowerLimitPrice", (long)QuotColumnBasic.LowerLimitPrice, 1),
            new DdeMdcColumn(104, "Basic.SettlementPrice", (long)QuotColumnBasic.SettlementPrice, 1),
            new DdeMdcColumn(105, "Basic.PreSettlementPrice", (long)QuotColumnBasic.PreSettlementPrice, 1),
            new DdeMdcColumn(106, "Basic.PreClosePrice", (long)QuotColumnBasic.PreClosePrice, 1),
            new DdeMdcColumn(107, "Basic.PreOpenInterest", (long)QuotColumnBasic.PreOpenInterest, 1),
            new DdeMdcColumn(108, "Basic.TsKind", (long)QuotColumnBasic.TsKind, 1),
            new DdeMdcColumn(109, "Basic.ClosePrice", (long)QuotColumnBasic.ClosePrice, 1),
            new DdeMdcColumn(110, "Basic.ReferencePrice", (long)QuotColumnBasic.ReferencePrice, 1),
            // - Deal -
            new DdeMdcColumn(200, "Deal.Date", (long)QuotColumnDeal.Date, 1),
            new DdeMdcColumn(201, "Deal.Time", (long)QuotColumnDeal.Time, 1),
            new DdeMdcColumn(202, "Deal.LastPrice", (long)QuotColumnDeal.LastPrice, 1),
            new DdeMdcColumn(203, "Deal.OpenPrice", (long)QuotColumnDeal.OpenPrice, 1),
            new DdeMdcColumn(204, "Deal.Amount", (long)QuotColumnDeal.Amount, 1),
            new DdeMdcColumn(205, "Deal.TotalAmount", (long)QuotColumnDeal.TotalAmount, 1),
            new DdeMdcColumn(206, "Deal.HighestPrice", (long)QuotColumnDeal.HighestPrice, 1),
            new DdeMdcColumn(207, "Deal.LowestPrice", (long)QuotColumnDeal.LowestPrice, 1),
            new DdeMdcColumn(208, "Deal.Volume", (long)QuotColumnDeal.Volume, 1),
            new DdeMdcColumn(209, "Deal.TotalVolume", (long)QuotColumnDeal.TotalVolume, 1),
            new DdeMdcColumn(210, "Deal.OpenInterest", (long)QuotColumnDeal.OpenInterest, 1),
            new DdeMdcColumn(211, "Deal.OutStandingVolume", (long)QuotColumnDeal.OutStandingVolume, 1),
            new DdeMdcColumn(212, "Deal.PriceInDepth", (long)QuotColumnDeal.PriceInDepth, 1),
            new DdeMdcColumn(213, "Deal.BidPrice", (long)QuotColumnDeal.BidPrice, 1),
            new DdeMdcColumn(214, "Deal.AskPrice", (long)QuotColumnDeal.AskPrice, 1),
            new DdeMdcColumn(215, "Deal.BidVolume", (long)QuotColumnDeal.BidVolume, 1),
            new DdeMdcColumn(216, "Deal.AskVolume", (long)QuotColumnDeal.AskVolume, 1),
            new DdeMdcColumn(217, "Deal.TradeCondition", (long)QuotColumnDeal.TradeCondition, 1),
            // - Depth -
            new DdeMdcColumn(300, "Depth.Date", (long)QuotColumnDepth.Date, 2),
            new DdeMdcColumn(301, "Depth.Time", (long)QuotColumnDepth.Time, 2),
            new DdeMdcColumn(302, "Depth.BidPrice1", (long)QuotColumnDepth.BidPrice1, 2),
            new DdeMdcColumn(303, "Depth.AskPrice1", (long)QuotColumnDepth.AskPrice1, 2),
            new DdeMdcColumn(304, "Depth.BidVolume1", (long)QuotColumnDepth.BidVolume1, 2),
            new DdeMdcColumn(305, "Depth.AskVolume1", (long)QuotColumnDepth.AskVolume1, 2),
            new DdeMdcColumn(306, "Depth.BidPrice2", (long)QuotColumnDepth.BidPrice2, 2),
            new DdeMdcColumn(307, "Depth.AskPrice2", (long)QuotColumnDepth.AskPrice2, 2),
            new DdeMdcColumn(308, "Depth.BidVolume2", (long)QuotColumnDepth.BidVolume2, 2),
            new DdeMdcColumn(309, "Depth.AskVolume2", (long)QuotColumnDepth.AskVolume2, 2),
            new DdeMdcColumn(310, "Depth.BidPrice3", (long)QuotColumnDepth.BidPrice3, 2),
            new DdeMdcColumn(311, "Depth.AskPrice3", (long)QuotColumnDepth.AskPrice3, 2),
            new DdeMdcColumn(312, "Depth.BidVolume3", (long)QuotColumnDepth.BidVolume3, 2),
            new DdeMdcColumn(313, "Depth.AskVolume3", (long)QuotColumnDepth.AskVolume3, 2),
            new DdeMdcColumn(314, "Depth.BidPrice4", (long)QuotColumnDepth.BidPrice4, 2),
            new DdeMdcColumn(315, "Depth.AskPrice4", (long)QuotColumnDepth.AskPrice4, 2),
            new DdeMdcColumn(316, "Depth.BidVolume4", (long)QuotColumnDepth.BidVolume4, 2),
            new DdeMdcColumn(317, "Depth.AskVolume4", (long)QuotColumnDepth.AskVolume4, 2),
            new DdeMdcColumn(318, "Depth.BidPrice5", (long)QuotColumnDepth.BidPrice5, 2),
            new DdeMdcColumn(319, "Depth.AskPrice5", (long)QuotColumnDepth.AskPrice5, 2),
            new DdeMdcColumn(320, "Depth.BidVolume5", (long)QuotColumnDepth.BidVolume5, 2),
            new DdeMdcColumn(321, "Depth.AskVolume5", (long)QuotColumnDepth.AskVolume5, 2),
            new DdeMdcColumn(322, "Depth.BidPrice6", (long)QuotColumnDepth.BidPrice6, 2),
            new DdeMdcColumn(323, "Depth.AskPrice6", (long)QuotColumnDepth.AskPrice6, 2),
            new DdeMdcColumn(324, "Depth.BidVolume6", (long)QuotColumnDepth.BidVolume6, 2),
            new DdeMdcColumn(325, "Depth.AskVolume6", (long)QuotColumnDepth.AskVolume6, 2),
            new DdeMdcColumn(326, "Depth.BidPrice7", (long)QuotColumnDepth.BidPrice7, 2),
            new DdeMdcColumn(327, "Depth.AskPrice7", (long)QuotColumnDepth.AskPrice7, 2),
            new DdeMdcColumn(328, "Depth.BidVolume7", (long)QuotColumnDepth.BidVolume7, 2),
            new DdeMdcColumn(329, "Depth.AskVolume7", (long)QuotColumnDepth.AskVolume7, 2),
            new DdeMdcColumn(330, "Depth.BidPrice8", (long)QuotColumnDepth.BidPrice8, 2),
            new DdeMdcColumn(331, "Depth.AskPrice8", (long)QuotColumnDepth.AskPrice8, 2),
            new DdeMdcColumn(332, "Depth.BidVolume8", (long)QuotColumnDepth.BidVolume8, 2),
            new DdeMdcColumn(333, "Depth.AskVolume8", (long)QuotColumnDepth.AskVolume8, 2),
            new DdeMdcColumn(334, "Depth.BidPrice9", (long)QuotColumnDepth.BidPrice9, 2),
            new DdeMdcColumn(335, "Depth.AskPrice9", (long)QuotColumnDepth.AskPrice9, 2),
            new DdeMdcColumn(336, "Depth.BidVolume9", (long)QuotColumnDepth.BidVolume9, 2),
            new DdeMdcColumn(337, "Depth.AskVolume9", (long)QuotColumnDepth.AskVolume9, 2),
            new DdeMdcColumn(338, "Depth.BidPrice10", (long)QuotColumnDepth.BidPrice10, 2),
            new DdeMdcColumn(339, "Depth.AskPrice10", (long)QuotColumnDepth.AskPrice10, 2),
            new DdeMdcColumn(340, "Depth.BidVolume10", (long)QuotColumnDepth.BidVolume10, 2),
            new DdeMdcColumn(341, "Depth.AskVolume10", (long)QuotColumnDepth.AskVolume10, 2),
            new DdeMdcColumn(342, "Depth.BidPrice11", (long)QuotColumnDepth.BidPrice11, 2),
            new DdeMdcColumn(343, "Depth.AskPrice11", (long)QuotColumnDepth.AskPrice11, 2),
            new DdeMdcColumn(344, "Depth.BidVolume11", (long)QuotColumnDepth.BidVolume11, 2),
            new DdeMdcColumn(345, "Depth.AskVolume11", (long)QuotColumnDepth.AskVolume11, 2),
            new DdeMdcColumn(346, "Depth.BidPrice12", (long)QuotColumnDepth.BidPrice12, 2),
            new DdeMdcColumn(347, "Depth.AskPrice12", (long)QuotColumnDepth.AskPrice12, 2),
            new DdeMdcColumn(348, "Depth.BidVolume12", (long)QuotColumnDepth.BidVolume12, 2),
            new DdeMdcColumn(349, "Depth.AskVolume12", (long)QuotColumnDepth.AskVolume12, 2),
            new DdeMdcColumn(350, "Depth.BidPrice13", (long)QuotColumnDepth.BidPrice13, 2),
            new DdeMdcColumn(351, "Depth.AskPrice13", (long)QuotColumnDepth.AskPrice13, 2),
            new DdeMdcColumn(352, "Depth.BidVolume13", (long)QuotColumnDepth.BidVolume13, 2),
            new DdeMdcColumn(353, "Depth.AskVolume13", (long)QuotColumnDepth.AskVolume13, 2),
            new DdeMdcColumn(354, "Depth.BidPrice14", (long)QuotColumnDepth.BidPrice14, 2),
            new DdeMdcColumn(355, "Depth.AskPrice14", (long)QuotColumnDepth.AskPrice14, 2),
            new DdeMdcColumn(356, "Depth.BidVolume14", (long)QuotColumnDepth.BidVolume14, 2),
            new DdeMdcColumn(357, "Depth.AskVolume14", (long)QuotColumnDepth.AskVolume14, 2),
            new DdeMdcColumn(358, "Depth.BidPrice15", (long)QuotColumnDepth.BidPrice15, 2),
            new DdeMdcColumn(359, "Depth.AskPrice15", (long)QuotColumnDepth.AskPrice15, 2),
            new DdeMdcColumn(360, "Depth.BidVolume15", (long)QuotColumnDepth.BidVolume15, 2),
            new DdeMdcColumn(361, "Depth.AskVolume15", (long)QuotColumnDepth.AskVolume15, 2),
            new DdeMdcColumn(362, "Depth.BidPrice16", (long)QuotColumnDepth.BidPrice16, 2),
            new DdeMdcColumn(363, "Depth.AskPrice16", (long)QuotColumnDepth.AskPrice16, 2),
            new DdeMdcColumn(364, "Depth.BidVolume16", (long)QuotColumnDepth.BidVolume16, 2),
            new DdeMdcColumn(365, "Depth.AskVolume16", (long)QuotColumnDepth.AskVolume16, 2),
            new DdeMdcColumn(366, "Depth.BidPrice17", (long)QuotColumnDepth.BidPrice17, 2),
            new DdeMdcColumn(367, "Depth.AskPrice17", (long)QuotColumnDepth.AskPrice17, 2),
            new DdeMdcColumn(368, "Depth.BidVolume17", (long)QuotColumnDepth.BidVolume17, 2),
            new DdeMdcColumn(369, "Depth.AskVolume17", (long)QuotColumnDepth.AskVolume17, 2),
            new DdeMdcColumn(370, "Depth.BidPrice18", (long)QuotColumnDepth.BidPrice18, 2),
            new DdeMdcColumn(371, "Depth.AskPrice18", (long)QuotColumnDepth.AskPrice18, 2),
            new DdeMdcColumn(372, "Depth.BidVolume18", (long)QuotColumnDepth.BidVolume18, 2),
            new DdeMdcColumn(373, "Depth.AskVolume18", (long)QuotColumnDepth.AskVolume18, 2),
            new DdeMdcColumn(374, "Depth.BidPrice19", (long)QuotColumnDepth.BidPrice19, 2),
            new DdeMdcColumn(375, "Depth.AskPrice19", (long)QuotColumnDepth.AskPrice19, 2),
            new DdeMdcColumn(376, "Depth.BidVolume19", (long)QuotColumnDepth.BidVolume19, 2),
            new DdeMdcColumn(377, "Depth.AskVolume19", (long)QuotColumnDepth.AskVolume19, 2),
            new DdeMdcColumn(378, "Depth.BidPrice20", (long)QuotColumnDepth.BidPrice20, 2),
            new DdeMdcColumn(379, "Depth.AskPrice20", (long)QuotColumnDepth.AskPrice20, 2),
            new DdeMdcColumn(380, "Depth.BidVolume20", (long)QuotColumnDepth.BidVolume20, 2),
            new DdeMdcColumn(381, "Depth.AskVolume20", (long)QuotColumnDepth.AskVolume20, 2),

        }; //# end DdeMdcColumns_

        // 欄位對應表
        private static Dictionary<string, DdeMdcColumn> DdeMdcColumnMapping_;

        // 靜態 建構
        static DDEProxy()
        {
            // Qeury Mapping
            DdeMdcColumnMapping_ = new Dictionary<string, DdeMdcColumn>();
            // The table holds 11 Basic, 18 Deal and 82 Depth entries. Dictionary.Add throws on a
            // repeated key, so every Name must be unique; otherwise the type initializer fails and
            // DDEProxy can't be used at all.
            for (int i = 0; i < DdeMdcColumns_.Length; i++)
            {
                DdeMdcColumnMapping_.Add(DdeMdcColumns_[i].Name, DdeMdcColumns_[i]);
            }
        }



        // 傳入變數
        private frmState frmState = null;
        /// <summary>
        /// Created once in the constructor and kept across Start/Stop cycles. Start and Stop check
        /// IsRunning before touching it, and OnStartAdvise adds each new subscription table to it.
        /// </summary>
        private BackgroundWork BGWorker;

        // 主要執行緒
        private Thread _AdviseThread;
        // 事件
        private ManualResetEvent _evtExit = new ManualResetEvent(false);
        /// <summary>
        /// Set by the advise thread after its server is unregistered and disposed, and waited on by
        /// Stop. Being auto-reset, one successful wait consumes the signal.
        /// </summary>
        private AutoResetEvent _evtDone = new AutoResetEvent(false);
        /// <summary>
        /// Auto-reset, so several QueueAdd calls before the thread wakes collapse into a single
        /// wake-up. For that reason the thread drains the whole queue on each wake instead of
        /// taking one item.
        /// </summary>
        private AutoResetEvent _evtNew = new AutoResetEvent(false);
        // 來源佇列
        private Queue<QueueItem> _Queues;

        // 狀態
        private ProxyState State_;
        // 狀態字串
        private string StateString_;

        // 最後工作
        private DateTime LastWork_ = DateTime.MinValue;
        // 最後傳送
        private DateTime LastSend_ = DateTime.MinValue;
        // 最後接收
        private DateTime LastRecv_ = DateTime.MinValue;

        // 要求的訂閱表格
        private Dictionary<string, WorkSubscribeLocalBase> SubscribeTables = new Dictionary<string,WorkSubscribeLocalBase>();
        // 要求的訂閱項目
        private Dictionary<string, WorkSubscribeLocalBase.SubItemBase> SubscribeSubItems = new Dictionary<string, WorkSubscribeLocalBase.SubItemBase>();
        // 共用同一訂閱項目的其他對話數
        private Dictionary<string, int> SubscribeShares = new Dictionary<string, int>();

        // 回應快取
        private Dictionary<string, byte[]> RequestCache_ = new Dictionary<string, byte[]>();

        // - 介面屬性 - 
        public frmMain Parent { get; private set; }
        /// <summary>
        /// Profile supplies the DDE service name that the advise thread registers, the key used for
        /// every log entry, and the alias.
        /// </summary>
        public DDEProfile Profile { get; private set; }
        /// <summary>
        /// UI is the list row that SetState asks Parent.UpdatePlugin to refresh after each state
        /// change.
        /// </summary>
        public ListViewItem UI { get; private set; }

        // 建構
        public DDEProxy(frmMain parent, DDEProfile profile, ListViewItem ui)
        {           
            // 指初
            this.Parent = parent;
            this.Profile = profile;
            this.UI = ui;

            // The BackgroundWork receives this proxy, which implements IBackgroundListener's
            // Heartbeat. The second argument is passed through as given.
            this.BGWorker = new BackgroundWork(this, 1000);
        }


        // - 自訂 -

        // 變更狀態
        private void SetState(ProxyState state, LogState logState, string stateString)
        {
            // 旗標設定狀態
            this.State_ = state;
            // State and text are stored first, so by the time the log entry and the UI refresh
            // happen, ProxyState and StateString already return the new values.
            this.StateString_ = stateString;
            // 寫入記錄
            WriteLog(logState, stateString);
            // 更新介面
            this.Parent.UpdatePlugin(this.UI);
        }

        // 寫入事件
        public void WriteLog(LogState logState, string logString)
        {
            // Each entry is tagged with Profile.Key and also stamps LastWork. SetState, the DDE
            // callbacks and failed Advise calls therefore all count as activity.
            Log.Append(logState, Profile.Key, logString);

            RaiseLastWork();
        }
        
        // 心跳事件
        void IBackgroundListener.Heartbeat()
        {
            // 記錄工作時間
            this.RaiseLastWork();
        }


        // 外部加入佇列
        public void QueueAdd(string topic, string item, byte[] datas)
        {
            // The bytes are cached before the item is queued. The advise thread's Advise call
            // makes the server ask OnAdvise, which reads this cache; caching later could let
            // Advise run before the new bytes are there.
            RequestCacheSet(topic, item, datas);
            
            // QueueAdd may run on a thread other than the advise thread, which dequeues under the
            // same lock.
            lock (_Queues)
            {
                // Only the Topic and Item are queued; the payload stays in the cache. If the same
                // pair is queued twice before the thread runs, both Advise calls deliver the
                // newest bytes.
                _Queues.Enqueue(new QueueItem(topic, item));
            }

            //# 發佈訊號
            _evtNew.Set();

        } //# QueueAdd

        // Advise Thread
        private void AdviseDDEThread()
        {           
            //# DDE 服務建構
            DDEServer adviseDDEServer = null;
            // If Register fails, the error state is set and the thread ends without the loop.
            try
            {                
                // The server is created, registered, advised, unregistered and disposed on this
                // one thread. Start sets this thread to STA before starting it.
                adviseDDEServer = new DDEServer(this);

                // Registers the DDE service under Profile.Service. From here on the library may
                // call OnStartAdvise, OnStopAdvise and OnAdvise through DDEServer.
                adviseDDEServer.Register(this.Profile.Service);
            }
            catch (Exception ex)
            {
                //#
                SetState(ProxyState.StartFail, LogState.Error, string.Format("啟動服務失敗! 原因:{0}", ex.Message));
                // Null-conditional because the DDEServer constructor itself may be what threw,
                // leaving nothing to dispose.
                adviseDDEServer?.Dispose();
                // Returns without setting _evtDone. Stop does nothing in the StartFail state, so
                // nothing is waiting for that signal.
                return;
            }

            //#
            SetState(ProxyState.Started, LogState.Information, "服務已啟動,工作中");
            
            // The queue and events are reset on every start rather than in the constructor. A new
            // queue drops items left from an earlier run. _evtExit is manual-reset, so it stays
            // signaled after the last Stop and would end this loop at once if not reset.
            try
            {              
                // 初使化 Queues
                _Queues = new Queue<QueueItem>();
                
                // 初使化 事件狀態
                _evtExit.Reset();
                // Signals left over from a previous run are cleared, so the first wait below
                // reflects only this run.
                _evtDone.Reset();
                _evtNew.Reset();

                // 監聽事件
                WaitHandle[] handles = new WaitHandle[] { _evtExit, _evtNew };

                //# 工作:: DDE Advise Loop
                bool boolRun = true;

                // The flag is set to false only on the exit signal.
                while (boolRun)
                {
                    // WaitAny returns the lowest index among signaled handles. When exit and new
                    // work are both pending, exit wins and any queued items are left undelivered.
                    switch (WaitHandle.WaitAny(handles))
                    {
                        case 0: //# 結束
                            boolRun = false;
                            // continue re-tests boolRun, which is now false, so the loop ends
                            // without draining the queue.
                            continue; //# ==> while (boolRun)

                        case 1: //# DDE Advise 請求
                            break;
                    }

                    QueueItem QI;

                    //# 解佇列
                    while (_Queues.Count > 0)
                    {
                        //# Queue Pop()
                        lock (_Queues)
                        {
                            // Only the Count test runs outside the lock. This line is the only
                            // place that dequeues, so Count can only grow between the test and
                            // Dequeue. Items added while draining are handled in the same pass,
                            // because Count is re-read each time.
                            QI = _Queues.Dequeue();
                        }

                        //# Advise DDE
                        try
                        {
                            // Advise makes the library push the item's value to the conversations
                            // advising on it. That value comes from DDEServer.OnAdvise and the
                            // request cache.
                            adviseDDEServer.Advise(QI.Topic, QI.Item);
                        }
                        catch (Exception ex)
                        {
                            // A failed Advise is logged and the loop moves on, so one bad pair
                            // doesn't stop delivery of the rest of the queue.
                            WriteLog(LogState.Error, string.Format("DDE::Advise 失敗! Topic='{0}', Item='{1}', 原因:{2}", QI.Topic, QI.Item, ex.Message));
                        }


                    } //# 解佇列 =>while (_Queues.Count > 0);

                } // # DDE Advise Loop => while (boolRun);
            }
            catch
            {
                // 忽略
            }
            finally
            {
                //# 解除 DDE server
                adviseDDEServer.Unregister();
                // Both calls sit in the finally, so a normal exit and an exception escaping the
                // loop both release the service name before _evtDone is set.
                adviseDDEServer.Dispose();
            }

            // #
            _evtDone.Set();


        } //# AdviseDDEThread()


        // - 介面實作 -

        #region -- IProxy成員 --

        // 啟動
        void IProxy.Start()
        {
            // Start is accepted only from the three stopped states. The actual startup runs on the
            // advise thread, which later moves the state to Started or StartFail.
            switch (State_)
            {
                case ProxyState.Stoped:
                case ProxyState.TroubleStop:
                case ProxyState.StartFail:
                    SetState(ProxyState.Starting, LogState.Information,
                        string.Format("啟動服務中, 參數:{0}", Profile.ToString()));

                    // 初使化表格
                    this.SubscribeTables = new Dictionary<string,WorkSubscribeLocalBase>();
                    // 初使化項目
                    this.SubscribeSubItems = new Dictionary<string, WorkSubscribeLocalBase.SubItemBase>();
                    // Fresh maps are made on every start. SubscribeTables is keyed by a symbol key
                    // built from exchange, symbol and level; SubscribeSubItems is keyed by
                    // Topic/Item; SubscribeShares counts the extra conversations per Topic/Item.
                    this.SubscribeShares = new Dictionary<string, int>();

                    // Advise DDE Thread
                    _AdviseThread = new Thread(AdviseDDEThread);
                    // The apartment state must be chosen before the thread starts, so it is set
                    // between construction and Start.
                    _AdviseThread.SetApartmentState(ApartmentState.STA);
                    // Start returns right after this call. The state stays Starting until the new
                    // thread has tried to register the service.
                    _AdviseThread.Start();

                    //# BackgroundWork Tasks
                    if (!BGWorker.IsRunning)
                    {
                        // BGWorker survives Stop/Start cycles, so it is started only when not
                        // already running.
                        BGWorker.Start();
                    }
                    break;

                // In these states Start only logs why it refused, and the state is left unchanged.
                case ProxyState.Starting:
                    WriteLog(LogState.Error, "嘗試啟動服務失敗! 原因:服務處於啟動中");
                    break;
                case ProxyState.Started:
                case ProxyState.StartedWarning:
                    WriteLog(LogState.Error, "嘗試啟動服務失敗! 原因:服務已經啟動");
                    break;
                case ProxyState.Stoping:
                    WriteLog(LogState.Error, "嘗試啟動服務失敗! 原因:服務處於結束工作中");
                    break;

            } // # end switch (State_)
        } //# void Start()

        // 中止
        void IProxy.Stop()
        {
            // Stop acts only in Started and StartedWarning. It logs a refusal in Starting and
            // Stoping, and does nothing in the stopped states.
            switch (State_)
            {
                case ProxyState.Started:
                case ProxyState.StartedWarning:                    
                    // The previous state is kept so the catch below can restore it if any step
                    // throws.
                    ProxyState oldState = State_;

                    try
                    {
                        // While the state is Stoping, further Start and Stop calls are refused
                        // with a log entry.
                        SetState(ProxyState.Stoping, LogState.Information, "中止服務中...");

                        if( BGWorker.IsRunning )
                        {
                            // The background work is stopped before the advise thread is told to
                            // exit.
                            BGWorker.Stop();
                        }

                        // 發佈 結束訊號
                        _evtExit.Set();

                        // Waits at most 5000 ms for the advise thread to signal completion. Either
                        // way the state ends as Stoped; only the message differs.
                        if (_evtDone.WaitOne(5000, false))
                        {
                            // 等待中止完成
                            SetState(ProxyState.Stoped, LogState.Information, "服務已中止");
                        }
                        else
                        {
                            // The thread did not finish in time, so it is aborted. Its finally
                            // block still unregisters the server.
                            _AdviseThread.Abort();
                            // 等待中止完成
                            SetState(ProxyState.Stoped, LogState.Information, "結束服務失敗,強制結束");
                        }

                        // ReleaseAdvise 執行緒
                        _AdviseThread = null;


                        // 回報 Market Server, DelAllTableSub
                        foreach (WorkSubscribeLocalBase tb in this.SubscribeTables.Values)
                        {
                            // Each subscription table with a RemoteWork is unsubscribed, and
                            // tables whose RemoteWork is null are skipped. This runs after the
                            // advise thread has been waited for or aborted.
                            if (tb.RemoteWork != null)
                            {
                                tb.RemoteWork.Unsubscribe();
                            }
                        }

                        // 清空
                        this.SubscribeTables.Clear();
                        this.SubscribeSubItems.Clear();
                        // All three maps are emptied here and Start builds new ones, so no
                        // subscription or share count carries over to the next run.
                        this.SubscribeShares.Clear();
                                                
                    }
                    catch (Exception ex)
                    {
                        // 恢復上次 State_
                        SetState(oldState, LogState.Error, string.Format("服務中止失敗! 原因:{0}", ex.Message));
                    }
                    break;
                
                case ProxyState.Starting:
                    WriteLog(LogState.Error, "服務中止失敗! 原因:服務正處於啟動工作中");
                    break;
                case ProxyState.Stoping:
                    WriteLog(LogState.Error, "服務中止失敗! 原因:服務已處於結束工作中");
                    break;
                case ProxyState.Stoped:
                case ProxyState.TroubleStop:
                case ProxyState.StartFail:
                    // There is nothing to stop in these states, so no log entry is written either.
                    break;

            } // # switch (State_)

        } //# void Stop()


        // - 介面服務屬性 -

        #region -- IProxy屬性成員 --
        // 服務名稱
        string IProxy.ServiceName { get { return "DDE"; } }

        // 服務型態
        ProxyState IProxy.ProxyState { get { return State_; } }

        // 服務型態
        PluginType IProxy.PluginType { get { return PluginType.Local; } }

        // 狀態字串
        string IProxy.StateString { get { return this.StateString_; } }

        // Key
        string IProxy.UKey { get { return this.Profile.Key; } }

        // 別名
        string IProxy.Alias { get { return this.Profile.Alias; } }

        // 工作時間
        public void RaiseLastWork()
        {
            // LastWork_, LastSend_ and LastRecv_ start as DateTime.MinValue and hold local time
            // from DateTime.Now once stamped.
            this.LastWork_ = DateTime.Now;
        }
        DateTime IProxy.LastWork { get { return this.LastWork_; } }

        // 傳送時間
        public void RaiseLastSend()
        {
            this.LastSend_ = DateTime.Now;
        }
        DateTime IProxy.LastSend { get { return this.LastSend_; } }

        // 接收時間
        public void RaiseLastRecv()
        {
            this.LastRecv_ = DateTime.Now;
        }
        DateTime IProxy.LastRecv { get { return this.LastRecv_; } }

        // 服務圖示
        Image IProxy.ServiceImage { get { return Properties.Resources.PluginImgDDE; } }

        // 服務描述
        string IProxy.ServiceDescription
        {
            get
            {
                return 
                    "DDE(Dynamic Data Exchange) Local Plugin\r\n" +
                    "支援 DDE 通訊協議伺服端，服務即時行情資訊。";
            }
        }

        // 服務細節
        string IProxy.ServiceDetail
        { 
            get 
            {
                // Builds three lines: the state text, the registered DDE service name, and
                // BGWorker's work count.
                StringBuilder sb = new StringBuilder();

                sb.AppendFormat("服務狀態：{0}\r\n", StateString_);
                sb.AppendFormat("DDE 標題：{0}\r\n", this.Profile.Service);
                sb.AppendFormat("背景工作：{0}\r\n", this.BGWorker.WorksCount);

                return sb.ToString();
            }
        } // # end IProxy.ServiceDetail
        #endregion -- IProxy屬性成員 --

        // 顯示狀態介面
        void IProxy.ShowFormState()
        {
            // Only one state window is kept: a second request activates the existing one.
            // CancelFormState clears the field so the next request builds a new window.
            if (frmState == null)
            {
                frmState = new frmState();
                // The window receives this proxy before it is shown.
                frmState.Proxy = this;
                frmState.Show();
            }
            else frmState.Activate();
        }

        // 解除狀態介面
        void IProxy.CancelFormState()
        {
            // 設定為空
            frmState = null;
        }

        // 顯示設定視窗
        void IProxy.ShowDialogSetup(IWin32Window owner)
        {
            // SetupPluginSet receives both the profile and this proxy before the dialog opens.
            frmSetupBase frm = new frmSetupBase();
            frm.SetupPluginSet(this.Profile, this);

            // ShowDialog blocks until the setup window closes, after which the window is disposed
            // here.
            frm.ShowDialog(owner);
            frm.Dispose();
        }

        // 設定資料
        PluginBaseSet IProxy.PluginSet
        {
            // The profile also serves as the plugin settings object.
            get { return this.Profile; }
        }

        // 快照背景工做分派
        WorkItemBase[] IProxy.SnapWorks()
        {
            // Hands back BGWorker's own snapshot of its works.
            return BGWorker.SnapWorks();
        }

        // Plugin 物件
        object IProxy.GetProxyObject { get { return this; }  }

        #endregion -- IProxy成員 --






        #region -- .NET DDE 開發 --

        //
        // _TopicItemCache 快取
        //
        // Key: Topic, Item, Value: byte[]
        // * Key 格式 => Topic + "\t" + Item

        public void RequestCacheSet(string Topic_Item, byte[] byteArr)
        {
            // RequestCache_ holds the latest bytes per pair under the key Topic + tab + Item, and
            // every access locks it. This overload takes a ready-made key, so callers must use the
            // same tab-joined form. For example, Topic 'EX.ABC' and Item 'Deal.LastPrice' give
            // 'EX.ABC\tDeal.LastPrice'; any other form is missed by RequestCacheGet.
            lock (RequestCache_)
            {
                RequestCache_[Topic_Item] = byteArr;
            }
        }

        public void RequestCacheSet(string Topic, string Item, byte[] byteArr)
        {
            lock (RequestCache_)
            {
                // A later set for the same pair replaces the earlier bytes, so only the newest
                // value is kept per Topic/Item.
                RequestCache_[string.Format("{0}\t{1}", Topic, Item)] = byteArr;
            }
        }

        /// <summary>
        /// Returns null when the pair has never been set. DDEServer.OnAdvise treats null as a cue
        /// to let the base class answer.
        /// </summary>
        public byte[] RequestCacheGet(string Topic, string Item)
        {
            byte[] rtnArr;
            lock (RequestCache_)
            {
                if ( RequestCache_.TryGetValue( string.Format("{0}\t{1}", Topic, Item), out rtnArr) )
                {
                    return rtnArr;
                }
            }

            return null;
        }





        #region -- DDE 事件 --

        // StartAdvise 處理
        public bool OnStartAdvise(DdemlConversation conversation, string item, int format)
        {
            // Every advise start is logged before any checks, including starts that are then
            // declined.
            WriteLog(LogState.Information, string.Format("DDE::OnStartAdvise Topic='{0}', Item='{1}', Format={2}",
                conversation.Topic, item, format)
                );

            //# 設定為 CF_TEXT 才合理!?
            if (format == 1)
            {
                // Only format 1 (CF_TEXT) is handled. Any other format, a parse failure, or a
                // column level other than 1 or 2 falls through to return false, which declines the
                // advise.
                string exch;
                string symbol;
                DdeMdcColumn column;

                //# 解析 Topic, Item
                if (this.DDEParse("OnStartAdvise", conversation.Topic, item, out exch, out symbol, out column))
                {
                    // 判斷 Level 
                    switch (column.Level)
                    {
                        // For Topic 'EX.ABC' and Item 'Deal.LastPrice', DDEParse gives exch 'EX',
                        // symbol 'ABC' and column 202 at level 1. The level 1 and 2 branches
                        // differ only in the classes used: Basic and Deal go to
                        // DDEWorkSubscribeL1Local, Depth to DDEWorkSubscribeL2Local.
                        case 1: // # Level 1 Columns
                            {
                                // 組出 Symbol key
                                string symKey = WorkSubscribeLocalBase.MakeSymbolKey(exch, symbol, column.Level);

                                // 準備 Symbol
                                WorkSubscribeLocalBase tb = null;

                                // 訂閱表格
                                lock (this.SubscribeTables)
                                {
                                    // Checked inside the SubscribeTables lock, so a second
                                    // conversation on the same Topic/Item only raises the share
                                    // count. Otherwise SubscribeSubItems.Add would throw on the
                                    // repeated key.
                                    if (ShareSubItem(conversation.Topic, item))
                                    {
                                        return true;
                                    }
                                    // An existing table for this symbol gains one more sub-item,
                                    // and BGWorker.Raise wakes the background work. No new table
                                    // or BGWorker.Add is needed.
                                    if (this.SubscribeTables.TryGetValue(symKey, out tb))
                                    {
                                        // 訂閱項目個體
                                        DDEWorkSubscribeL1Local.DDESubItem subItem =
                                            new DDEWorkSubscribeL1Local.DDESubItem(tb, conversation.Topic, item, column);

                                        // 訂閱項目表格
                                        lock (this.SubscribeSubItems)
                                        {
                                            // 增加 Item Key
                                            this.SubscribeSubItems.Add(subItem.UniqueKey, subItem);
                                        }

                                        // 訂閱項目
                                        tb.ItemAdd(subItem);

                                        // 讓 BG Work 立即執行
                                        BGWorker.Raise();
                                    }
                                    else
                                    {
                                        // 建立 訂閱表格
                                        tb = new DDEWorkSubscribeL1Local(this, conversation.Topic, exch, symbol, item);
                                        // A new table is registered in SubscribeTables and with
                                        // BGWorker, and its constructor receives the first Topic
                                        // and Item that asked for it.
                                        this.SubscribeTables.Add(symKey, tb);

                                        // 訂閱項目個體
                                        DDEWorkSubscribeL1Local.DDESubItem subItem =
                                            new DDEWorkSubscribeL1Local.DDESubItem(tb, conversation.Topic, item, column);

                                        // 訂閱項目表格
                                        lock (this.SubscribeSubItems)
                                        {
                                            // 增加 Item Key
                                            this.SubscribeSubItems.Add(subItem.UniqueKey, subItem);
                                        }

                                        // 訂閱項目
                                        tb.ItemAdd(subItem);

                                        // 加入 BG Work
                                        BGWorker.Add(tb);
                                    }
                                } //# end TableCollection Lock

                                // 記錄傳送時間
                                RaiseLastSend();
                                // Returning true accepts the advise; RaiseLastSend stamps the send
                                // time first.
                                return true;
                            }
                        case 2: // # Level 2 Columns
                            {
                                // 組出 Symbol key
                                string symKey = WorkSubscribeLocalBase.MakeSymbolKey(exch, symbol, column.Level);

                                // 準備 Symbol
                                WorkSubscribeLocalBase tb = null;

                                // 訂閱表格
                                lock (this.SubscribeTables)
                                {
                                    if (ShareSubItem(conversation.Topic, item))
                                    {
                                        return true;
                                    }
                                    if (this.SubscribeTables.TryGetValue(symKey, out tb))
                                    {
                                        // 訂閱項目個體
                                        DDEWorkSubscribeL2Local.DDESubItem subItem =
                                            new DDEWorkSubscribeL2Local.DDESubItem(tb, conversation.Topic, item, column);

                                        // 訂閱項目表格
                                        lock (this.SubscribeSubItems)
                                        {
                                            // 增加 Item Key
                                            this.SubscribeSubItems.Add(subItem.UniqueKey, subItem);
                                        }

                                        // 訂閱項目
                                        tb.ItemAdd(subItem);

                                        // 讓 BG Work 立即執行
                                        BGWorker.Raise();
                                    }
                                    else
                                    {
                                        // 建立 訂閱表格
                                        tb = new DDEWorkSubscribeL2Local(this, conversation.Topic, exch, symbol, item);
                                        // The symbol key includes the level, so Depth items get
                                        // their own L2 table even when an L1 table exists for the
                                        // same Topic.
                                        this.SubscribeTables.Add(symKey, tb);

                                        // 訂閱項目個體
                                        DDEWorkSubscribeL2Local.DDESubItem subItem =
                                            new DDEWorkSubscribeL2Local.DDESubItem(tb, conversation.Topic, item, column);

                                        // 訂閱項目表格
                                        lock (this.SubscribeSubItems)
                                        {
                                            // 增加 Item Key
                                            this.SubscribeSubItems.Add(subItem.UniqueKey, subItem);
                                        }

                                        // 訂閱項目
                                        tb.ItemAdd(subItem);

                                        // 加入 BG Work
                                        BGWorker.Add(tb);
                                    }
                                } //# end TableCollection Lock

                                // 記錄傳送時間
                                RaiseLastSend();
                                return true;
                            }

                    } //# end switch (column.Level)

                } //# end if DDEParse(...)

            } //# end if (format == 1)

            //# 交由系統回應??
            return false;

        } //# end OnStartAdvise

        // 同一 Topic/Item 已由其他對話訂閱時, 共用該訂閱項目 (DDE Advise 會送給每個對話), 並送出目前的值
        // 呼叫者須持有 SubscribeTables 鎖
        private bool ShareSubItem(string topic, string item)
        {
            // The key is built with DDEWorkSubscribeL1Local.MakeUniqueKey for both levels, the
            // same call OnStopAdvise uses to find and remove the entry.
            string subKey = DDEWorkSubscribeL1Local.MakeUniqueKey(topic, item);
            if (!this.SubscribeSubItems.ContainsKey(subKey))
            {
                return false;
            }
            int shares;
            // Shares counts only the extra conversations. The first subscriber creates the
            // sub-item with no entry here, the second makes it 1 and the third 2. TryGetValue
            // leaves 0 when absent, so the first share stores 1.
            this.SubscribeShares.TryGetValue(subKey, out shares);
            this.SubscribeShares[subKey] = shares + 1;
            // Cached bytes, if any, are queued at once so the new conversation gets the last value
            // without waiting for the next update. With nothing cached yet, it waits.
            byte[] datas = RequestCacheGet(topic, item);
            if (datas != null)
            {
                QueueAdd(topic, item, datas);
            }
            // True makes OnStartAdvise accept the advise without creating anything new.
            return true;
        }

        // StopAdvise 處理
        public void OnStopAdvise(DdemlConversation conversation, string item)
        {
            WriteLog(LogState.Information, string.Format("DDE::OnStopAdvise Topic='{0}', Item='{1}'",
                conversation.Topic, item)
                );

            string exch;
            string symbol;
            // Without a share entry, the sub-item is removed from SubscribeSubItems and from its
            // parent table. ItemDel returns how many items are left; at 0 the table is dropped
            // from SubscribeTables by its own SymbolKey. A parse failure or an unknown Topic/Item
            // changes nothing.
            DdeMdcColumn column;

            //# 解析 Topic, Item
            if (this.DDEParse("OnStopAdvise", conversation.Topic, item, out exch, out symbol, out column))
            {
                // 組出 Symbol key
                string symKey = WorkSubscribeLocalBase.MakeSymbolKey(exch, symbol, column.Level);
                // 組出 SubItem key
                string subKey = DDEWorkSubscribeL1Local.MakeUniqueKey(conversation.Topic, item);


                // 訂閱表格
                lock (this.SubscribeTables)
                {
                    // 還有其他對話共用時, 只減少共用數
                    int shares;
                    // A share entry means other conversations still use this Topic/Item, so only
                    // the count drops. With three conversations, the first two stops take shares 2
                    // → 1 → removed, and only the third stop removes the sub-item.
                    if (this.SubscribeShares.TryGetValue(subKey, out shares))
                    {
                        if (shares > 1) this.SubscribeShares[subKey] = shares - 1;
                        else this.SubscribeShares.Remove(subKey);
                        return;
                    }

                    // 要移除的 Item
                    WorkSubscribeLocalBase.SubItemBase subItem = null;

                    // 訂閱項目表格
                    lock (this.SubscribeSubItems)
                    {
                        // 找到就移除
                        if (SubscribeSubItems.TryGetValue(subKey, out subItem )) 
                        {
                            // 移除 Item Key
                            this.SubscribeSubItems.Remove(subKey);
                        }
                    }

                    // 移除成功
                    if (subItem != null)
                    {
                        // 訂閱項目表格 移除 訂閱項目, 沒有訂閱項目
                        if (subItem.Parent.ItemDel(subItem) == 0)
                        {
                            // 訂閱表格 移除 訂閱表格
                            this.SubscribeTables.Remove(subItem.Parent.SymbolKey);
                        }
                    }
                }
            } //# end if (this.DDEParse(...))
            
        }   //# end OnStopAdvise

        // Advise 處理
        public byte[] OnAdvise(string topic, string item, int format)
        {
            // Logged for every advise callback, whatever the format.
            WriteLog(LogState.Information, string.Format("DDE::OnAdvise Topic='{0}', Item='{1}', Format={2}",
                topic, item, format)
                );

            //# 設定為 CF_TEXT 才合理!?
            if (format == 1)
            {
                // For text format, the latest cached bytes for the pair are returned. Null, from a
                // cache miss or another format, makes DDEServer defer to the base class.
                return this.RequestCacheGet(topic, item);
            }

            //# 交由系統回應??
            return null;
        }   //# end OnAdvise



        #endregion -- DDE 事件 --




        // 解析 Topic 為 交易所 與 商品代碼, 格式 Exch.CommCode
        private bool GetDDESymbol(string topic, out string exch, out string symbol)
        {
            // Splits at the first dot, and dot > 0 requires a non-empty exchange. 'EX.ABC' gives
            // 'EX' and 'ABC', and 'EX.ABC.1' gives 'EX' and 'ABC.1'. '.ABC' and 'ABC' fail, while
            // 'EX.' succeeds with an empty symbol.
            int dot = topic.IndexOf(".");
            if (dot > 0)
            {
                exch = topic.Substring(0, dot);
                symbol = topic.Substring(dot + 1);
                return true;
            }

            // Out parameters must be assigned on every path, so both are set to null on failure.
            exch = null;
            symbol = null;
            return false;
        }

        /// <summary>
        /// 解析 DDE Topic, Item
        /// </summary>
        private bool DDEParse(string logname, string Topic, string Item, out string exch, out string symbol, out DdeMdcColumn column)
        {
            #region -- [Parse] - 解析代碼 --
            //# 解析 Topic 主題代碼 解析失敗
            if (false == GetDDESymbol(Topic, out exch, out symbol))
            {
                //# 交由系統回應??
                WriteLog(LogState.Error,
                    string.Format("{0} Service='{1}', Topic='{2}', Item='{3}', Topic 解析格式失敗, 須為 Exch.CommCode, 並注意大小寫", logname, this.Profile.Service, Topic, Item)
                    );

                // column has not been assigned on this path, so all three outs are set before
                // returning false.
                exch = null;
                symbol = null;
                column = null;
                return false;
            }

            //# 解析 Item 欄位
            if (false == DDEApi.FindColumn(Item, out column) )
            {
                // The Item must match a column Name exactly, and a miss is logged with the
                // service, Topic and Item. On this path exch and symbol keep the values already
                // parsed from the Topic.
                WriteLog(LogState.Error,
                    string.Format("{0} Service='{1}', Topic='{2}', Item='{3}', Item 解析格式失敗, 須為 Quot.Column, 並注意大小寫", logname, this.Profile.Service, Topic, Item)
                    );

                //# 交由系統回應??
                column = null; 
                return false;
            }

            #endregion -- [Parse] - 解析代碼 --

            // On success exch, symbol and column are all set, and column.Level is 1 or 2 because
            // it comes from the static table.
            return true;
        }

        #endregion -- .NET DDE 開發 --

    } //# end class DDEProxy

    #endregion -- class DDEProxy --
}
