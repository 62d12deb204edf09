/*
 * Connects one IB client market-data request for a symbol to an L1 quote subscription and passes
 * each incoming quote on to every IB session registered for that symbol. The outer work object
 * runs as a small state machine in HaWorking. It first asks the proxy's parent to subscribe the
 * symbol, and later, when resumed, drains its queued quotes and hands each one to all registered
 * sub-items. Each IBSubItem belongs to one session and request id. On its first quote it sends a
 * full snapshot followed by a snapshot-end message, and after that only updated fields, in one of
 * two tick layouts chosen by IsV100.
 */
using System;
using System.Collections.Generic;

using MdcCSApi;
using static MdcQM.LogCenter;

namespace MdcQM.Plugin.IB
{
    /// <summary>
    /// 代表訂閱行情工作的 Mdcs 套件行情訂閱子工作.
    /// </summary>
    public class IBWorkSubscribeL1Local : WorkSubscribeL1Local
    {
        /// <summary>
        /// 使用 IBProxy 繼承含別產生一個新的<see cref="T:MdcQM.Plugin.IB.IBWorkSubscribeL1Local"/> 實體.
        /// </summary>
        /// <param name="proxy">訂閱行情的 IBProxy 物件.</param>
        /// <param name="message">提供市場行情請求的訊息.</param>
        public IBWorkSubscribeL1Local(IB.IBProxy proxy, IBProxyServer.CRMRequestMarketData message)
        {
            // The proxy is kept because logging, the owner returned by Mine, the unique key and
            // the subscribe call all go through it.
            this.Proxy = proxy;
            this.Exchange = message.Exchange;
            // Category comes from the IB security type, and the symbol comes from GetSymbol over
            // both symbol fields; MakeSymbolKey makes the same GetSymbol call, so a request and
            // its work resolve to the same symbol.
            this.Category = IB.IBToolkit.IBCategory2CommodityCategory(message.SecType);
            this.Symbol = IB.IBToolkit.GetSymbol(message.LocalSymbol, message.Symbol);
        }

        /// <summary>
        /// 組合特定格式的訂閱識別值.
        /// </summary>
        /// <param name="message">提供市場行情請求的訊息.</param>
        /// <returns>回應特定格式的訂閱識別值.</returns>
        public static string MakeSymbolKey(IBProxyServer.CRMRequestMarketData message)
        {
            // Level 1 is passed to match this L1 work, so requests with the same exchange and
            // resolved symbol always yield the same key.
            return WorkSubscribeLocalBase.MakeSymbolKey(message.Exchange,
                IB.IBToolkit.GetSymbol(message.LocalSymbol, message.Symbol), 1);
        }

        /// <summary>
        /// 組合特定格式之用來識別訂閱請求的鍵值.
        /// </summary>
        /// <param name="sessionId">IB 請求的工作階段識別值.</param>
        /// <param name="reqId">IB 訂閱請求的識別編號.</param>
        /// <returns>回傳訂閱請求之鍵值.</returns>
        public static string MakeUniqueKey(int sessionId, int reqId)
        {
            // Joins session id and request id with a dash, e.g. session 3 and request 17 give
            // "3-17", so equal request ids from different sessions stay distinct.
            return string.Format("{0}-{1}", sessionId, reqId);
        }

        /// <summary>
        /// 取得或設定訂閱工作所屬的 IBProxy 物件.
        /// </summary>
        public IBProxy Proxy { get; private set; }

        /// <summary>
        /// 送出日誌字串.
        /// </summary>
        /// <param name="logState">日誌狀態.</param>
        /// <param name="logString">日誌字串.</param>
        public override void WriteLog(LogState logState, string logString)
        {
            // Logging is delegated to the owning proxy.
            this.Proxy.WriteLog(logState, logString);
        }

        /// <summary>
        /// 檢查行情更新是否可以處理.
        /// </summary>
        /// <param name="Quotation">行情更新的資料結構.</param>
        /// <returns>
        /// <c>true</c> 如果可以處理行情更新.<br/>
        /// <c>false</c> 如果不可以處理行情更新.<br/>
        /// </returns>
        protected override bool QuotCanProcess(MdcCSApi.Mdcs_Quotation Quotation)
        {
            // The first quote, while LastQuot is still null, is always accepted; after that a
            // quote is processed only when its deal update flag is non-zero.
            return this.LastQuot == null ? true :
                Quotation.Deal._flag.Update != 0;
        }

        /// <summary>
        /// 取得訂閱代理識別值.
        /// </summary>
        public override string UniqueKey { get { return $"{this.Proxy.Profile.Key}:{base.SymbolKey}:{base.Level}"; } }

        /// <summary>
        /// 執行工作.
        /// </summary>
        public override void HaWorking()
        {
            // NotStart and Retry both issue the subscribe request, Resume drains queued quotes,
            // and any other state, including Suspend, does nothing on this pass.
            switch (this.State)
            {
                case WorkState.NotStart:
                case WorkState.Retry:
                    // 訂閱請求.
                    this.Proxy.RaiseLastSend();

                    // The proxy's parent is cast directly to IRemoteQuotationRequest, so a parent
                    // that does not implement it throws InvalidCastException here; the returned
                    // result decides the next state.
                    switch (((IRemoteQuotationRequest)this.Proxy.Parent).SubscribeSymbolL1(this))
                    {
                        // Next and RetryLater both leave the work in Retry, so the subscribe call
                        // is repeated on a later pass.
                        case WorkResult.Next:
                            this.State = WorkState.Retry;
                            break;
                        // Done and Reject mark the work for removal; a result not listed in this
                        // switch leaves the state unchanged.
                        case WorkResult.Done:
                        case WorkResult.Reject:
                            this.State = WorkState.Remove;
                            break;
                        case WorkResult.RetryLater:
                            this.State = WorkState.Retry;
                            break;
                        // An accepted asynchronous request parks the work in Suspend, and it does
                        // nothing further until its state is set to Resume elsewhere.
                        case WorkResult.AcceptAsyncWait:
                            this.State = WorkState.Suspend;
                            this.WriteLog(LogState.Information, string.Format("請求遠端L1訂閱, 商品 {0}:{1}", this.Exchange, this.Symbol));
                            break;
                    }
                    break;
                case WorkState.Resume:
                    bool isend = false;

                    // Loops until the queue is empty, taking one quote per iteration so the Quots
                    // lock is held only for a single dequeue and other threads can keep enqueueing
                    // in the meantime.
                    while (!isend)
                    {
                        MdcCSApi.Mdcs_Quotation quot = null;

                        lock (this.Quots)
                        {
                            if (this.Quots.Count > 0) quot = this.Quots.Dequeue();
                            else
                                isend = true;
                        }

                        if (!isend)
                        {
                            SubItemBase[] items = null;

                            // Items are copied to an array under the Items lock and processed
                            // outside it, so the sends inside Process do not block adding or
                            // removing items, and changes made during the loop do not disturb the
                            // foreach.
                            lock (this.Items)
                            {
                                if (this.Items.Count > 0)
                                {
                                    items = new SubItemBase[this.Items.Count];
                                    this.Items.Values.CopyTo(items, 0);
                                }
                            }

                            // When no items are registered, the dequeued quote is dropped and the
                            // receive time is not raised.
                            if (items != null)
                            {
                                foreach (var item in items) item.Process(quot);
                                // RaiseLastRecv is called once per quote, after every item has
                                // received it.
                                this.Proxy.RaiseLastRecv();
                            }
                        }
                    }

                    // Once the queue is drained the work returns to Suspend; a quote enqueued
                    // after the final empty check waits for the next Resume.
                    this.State = WorkState.Suspend;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 傳回工作擁有者.
        /// </summary>
        public override IProxy Mine
        {
            // The owner is the IB proxy, which IBSubItem.Process reaches through Parent.Mine.
            get { return this.Proxy; }
        }

        /// <summary>
        /// 代表 IB 訂閱項目的類別.
        /// </summary>
        public class IBSubItem : WorkSubscribeLocalBase.SubItemBase
        {
            /// <summary>
            /// 最後一筆成交量.
            /// </summary>
            private ulong lastVolume_;

            /// <summary>
            /// 產生一個新的 IBSubItem 實體.
            /// </summary>
            /// <param name="parent">IBSubItem 的母工作.</param>
            /// <param name="session">IB 請求的工作階段.</param>
            /// <param name="message">IB 訂閱行情的請求.</param>
            public IBSubItem(WorkSubscribeLocalBase parent, IBProxyServer.IBSession session,
                IBProxyServer.CRMRequestMarketData message) : base(parent)
            {
                // Session and request are fixed at construction; every tick below is built from
                // Message and sent on Session.
                this.Session = session;
                this.Message = message;
            }

            /// <summary>
            /// 取得 IB 請求的工作階段.
            /// </summary>
            public IBProxyServer.IBSession Session { get; private set; }

            /// <summary>
            /// 取得 IB 訂閱行情的請求.
            /// </summary>
            public IBProxyServer.CRMRequestMarketData Message { get; private set; }

            /// <summary>
            /// 取得訂閱字項目次要鍵值規則.<para/>
            /// 應用程式端: sessionId-reqId - 用來在不同的工作階段系統中識別訂閱請求的鍵值.
            /// </summary>
            public override string UniqueKey
            {
                // The key uses session and request id rather than the symbol, so several requests
                // for one symbol can be separate items of the same work.
                get { return IBWorkSubscribeL1Local.MakeUniqueKey(this.Session.SessionId, this.Message.ReqId); }
            }

            /// <summary>
            /// 處理一筆行情.
            /// </summary>
            /// <param name="quot">行情資料.</param>
            public override void Process(MdcCSApi.Mdcs_Quotation quot)
            {
                // Any exception while building or sending ticks is caught and discarded, so the
                // remaining ticks of this quote are skipped for this item only, and HaWorking
                // still delivers the quote to the other items.
                try
                {
                    // The first quote an item sees is treated as a snapshot: every existing field
                    // is sent regardless of update flags, and a snapshot-end message follows.
                    bool issnap = !this.SnapSended;

                    // The flag is set before anything is sent, so later quotes are treated as
                    // incremental even if sending this one stops partway.
                    this.SnapSended = true;

                    // Incremental quotes with a total volume of 0 are ignored entirely, while the
                    // snapshot is sent even at zero volume.
                    if (issnap || quot.Deal.TotalVolume != 0u)
                    {
                        // 回應行情更新.
                        if (this.Session.IsV100)
                        {
                            // In the V100 layout, no ticks are sent unless the owner's proxy
                            // object is an IBProxy; only the snapshot end can still follow.
                            var proxy = this.Parent.Mine.GetProxyObject as IBProxy;

                            if (proxy != null)
                            {
                                // Each field follows the same rule: it must exist in the quote,
                                // and on incremental quotes a single price must itself be updated
                                // (IsUpdateAll), while a price-and-size pair is sent when either
                                // part changed (IsUpdateSome).
                                if (quot.Deal._flag.IsExistAll(MdcCSApi.QuotColumnDeal.OpenPrice))
                                {
                                    if (issnap || quot.Deal._flag.IsUpdateAll(MdcCSApi.QuotColumnDeal.OpenPrice))
                                    {
                                        // The last constructor argument is true on every V100 tick
                                        // and false on every legacy tick.
                                        IBProxyServer.SRMTickPrice srmopen = new IBProxyServer.SRMTickPrice(this.Message, IBProxyServer.TickType.OPEN, quot.Deal.OpenPrice, 0, true);
                                        this.Session.Send(srmopen);
                                    }
                                }

                                if (quot.Deal._flag.IsExistAll(MdcCSApi.QuotColumnDeal.HighestPrice))
                                {
                                    if (issnap || quot.Deal._flag.IsUpdateAll(MdcCSApi.QuotColumnDeal.HighestPrice))
                                    {
                                        IBProxyServer.SRMTickPrice srmhigh = new IBProxyServer.SRMTickPrice(this.Message, IBProxyServer.TickType.HIGH, quot.Deal.HighestPrice, 0, true);
                                        this.Session.Send(srmhigh);
                                    }
                                }

                                if (quot.Deal._flag.IsExistAll(MdcCSApi.QuotColumnDeal.LowestPrice))
                                {
                                    if (issnap || quot.Deal._flag.IsUpdateAll(MdcCSApi.QuotColumnDeal.LowestPrice))
                                    {
                                        IBProxyServer.SRMTickPrice srmlow = new IBProxyServer.SRMTickPrice(this.Message, IBProxyServer.TickType.LOW, quot.Deal.LowestPrice, 0, true);
                                        this.Session.Send(srmlow);
                                    }
                                }

                                // The pre-settlement price is reported as CLOSE when it exists and
                                // is sendable, and the previous close is the fallback; on an
                                // incremental quote where the settlement exists but did not
                                // change, the else branch can still send an updated previous close
                                // as CLOSE.
                                if (quot.Basic._flag.IsExistAll(MdcCSApi.QuotColumnBasic.PreSettlementPrice) &&
                                    (issnap || quot.Basic._flag.IsUpdateAll(MdcCSApi.QuotColumnBasic.PreSettlementPrice)))
                                {
                                    IBProxyServer.SRMTickPrice srmclose = new IBProxyServer.SRMTickPrice(this.Message, IBProxyServer.TickType.CLOSE, quot.Basic.PreSettlementPrice, 0, true);
                                    this.Session.Send(srmclose);
                                }
                                else if (quot.Basic._flag.IsExistAll(MdcCSApi.QuotColumnBasic.PreClosePrice))
                                {
                                    if (issnap || quot.Basic._flag.IsUpdateAll(MdcCSApi.QuotColumnBasic.PreClosePrice))
                                    {
                                        IBProxyServer.SRMTickPrice srmclose = new IBProxyServer.SRMTickPrice(this.Message, IBProxyServer.TickType.CLOSE, quot.Basic.PreClosePrice, 0, true);
                                        this.Session.Send(srmclose);
                                    }
                                }

                                // Bid is sent when price or size changed, e.g. a size change from
                                // 5 to 7 at an unchanged price still resends both values.
                                if (quot.Deal._flag.IsExistAll(MdcCSApi.QuotColumnDeal.BidPrice | MdcCSApi.QuotColumnDeal.BidVolume))
                                {
                                    if (issnap || quot.Deal._flag.IsUpdateSome(MdcCSApi.QuotColumnDeal.BidPrice | MdcCSApi.QuotColumnDeal.BidVolume))
                                    {
                                        IBProxyServer.SRMTickPrice srmbid = new IBProxyServer.SRMTickPrice(Message, IBProxyServer.TickType.BID, quot.Deal.BidPrice, quot.Deal.BidVolume, true);
                                        this.Session.Send(srmbid);
                                    }
                                }

                                if (quot.Deal._flag.IsExistAll(MdcCSApi.QuotColumnDeal.AskPrice | MdcCSApi.QuotColumnDeal.AskVolume))
                                {
                                    if (issnap || quot.Deal._flag.IsUpdateSome(MdcCSApi.QuotColumnDeal.AskPrice | MdcCSApi.QuotColumnDeal.AskVolume))
                                    {
                                        IBProxyServer.SRMTickPrice srmask = new IBProxyServer.SRMTickPrice(this.Message, IBProxyServer.TickType.ASK, quot.Deal.AskPrice, quot.Deal.AskVolume, true);
                                        this.Session.Send(srmask);
                                    }
                                }

                                // Trade ticks need last price, date, time, total volume and last
                                // volume all present, and on incremental quotes they fire only
                                // when total volume changed, so a quote with the same cumulative
                                // volume sends none of them.
                                if (quot.Deal._flag.IsExistAll(
                                    MdcCSApi.QuotColumnDeal.LastPrice | MdcCSApi.QuotColumnDeal.Date | MdcCSApi.QuotColumnDeal.Time | MdcCSApi.QuotColumnDeal.TotalVolume | MdcCSApi.QuotColumnDeal.Volume) &&
                                    (issnap || quot.Deal._flag.IsUpdateSome(MdcCSApi.QuotColumnDeal.TotalVolume)))
                                {
                                    // VOLUME is sent first, before the timestamp and RT_VOLUME
                                    // strings derived from the same quote.
                                    IBProxyServer.SRMTickSize srmvolume = new IBProxyServer.SRMTickSize(this.Message, IBProxyServer.TickType.VOLUME, quot.Deal.TotalVolume);
                                    this.Session.Send(srmvolume);

                                    // The deal time is shifted back by Basic.Utc minutes; for
                                    // example, an offset of 480 turns 09:00 into 01:00 of the same
                                    // day.
                                    var wdt = quot.Deal.DateTime - TimeSpan.FromMinutes(quot.Basic.Utc);
                                    // The floored DateTimeToDouble value becomes the
                                    // LAST_TIMESTAMP string.
                                    var dd = Math.Floor(IBProxyServer.IBServer.DateTimeToDouble(wdt));

                                    var smsdate = dd.ToString();
                                    IBProxyServer.SRMTickString srmdate = new IBProxyServer.SRMTickString(this.Message, IBProxyServer.TickType.LAST_TIMESTAMP, smsdate);
                                    this.Session.Send(srmdate);

                                    // RT_VOLUME is a semicolon-separated string of last price,
                                    // last volume, the same time value times 1000 and floored,
                                    // total volume, last price again, and true; e.g. a time value
                                    // of 12.3456 gives "12" as the timestamp and 12345 as the
                                    // third field.
                                    var smsvalue = $"{quot.Deal.LastPrice};" +
                                        $"{quot.Deal.Volume};" +
                                        $"{Math.Floor(IBProxyServer.IBServer.DateTimeToDouble(wdt) * 1000).ToString()};" +
                                        $"{quot.Deal.TotalVolume};" +
                                        $"{quot.Deal.LastPrice};" +
                                        $"true";
                                    // RT_VOLUME goes out last, after VOLUME and LAST_TIMESTAMP for
                                    // the same quote.
                                    IBProxyServer.SRMTickString srmtime = new IBProxyServer.SRMTickString(this.Message, IBProxyServer.TickType.RT_VOLUME, smsvalue);
                                    this.Session.Send(srmtime);
                                }
                            }
                        }
                        else
                        {
                            // 回應行情更新.
                            if (quot.Deal._flag.IsExistAll(MdcCSApi.QuotColumnDeal.Date | MdcCSApi.QuotColumnDeal.Time))
                            {
                                // The legacy layout sends a timestamp whenever date or time
                                // changed, independent of total volume, using the same UTC shift
                                // and flooring as the V100 branch.
                                if (issnap || quot.Deal._flag.IsUpdateSome(MdcCSApi.QuotColumnDeal.Date | MdcCSApi.QuotColumnDeal.Time))
                                {
                                    var wdt = quot.Deal.DateTime - TimeSpan.FromMinutes(quot.Basic.Utc);
                                    var d = Math.Floor(IBProxyServer.IBServer.DateTimeToDouble(wdt)).ToString();
                                    var srmdate = new IBProxyServer.SRMTickString(this.Message, IBProxyServer.TickType.LAST_TIMESTAMP, d);
                                    this.Session.Send(srmdate);
                                }
                            }

                            if (quot.Deal._flag.IsExistAll(MdcCSApi.QuotColumnDeal.BidPrice | MdcCSApi.QuotColumnDeal.BidVolume))
                            {
                                if (issnap || quot.Deal._flag.IsUpdateSome(MdcCSApi.QuotColumnDeal.BidPrice | MdcCSApi.QuotColumnDeal.BidVolume))
                                {
                                    IBProxyServer.SRMTickPrice srmbid = new IBProxyServer.SRMTickPrice(Message, IBProxyServer.TickType.BID, quot.Deal.BidPrice, quot.Deal.BidVolume, false);
                                    this.Session.Send(srmbid);
                                }
                            }

                            if (quot.Deal._flag.IsExistAll(MdcCSApi.QuotColumnDeal.AskPrice | MdcCSApi.QuotColumnDeal.AskVolume))
                            {
                                if (issnap || quot.Deal._flag.IsUpdateSome(MdcCSApi.QuotColumnDeal.AskPrice | MdcCSApi.QuotColumnDeal.AskVolume))
                                {
                                    IBProxyServer.SRMTickPrice srmask = new IBProxyServer.SRMTickPrice(this.Message, IBProxyServer.TickType.ASK, quot.Deal.AskPrice, quot.Deal.AskVolume, false);
                                    this.Session.Send(srmask);
                                }
                            }

                            // 開高低.
                            if (quot.Deal._flag.IsExistAll(MdcCSApi.QuotColumnDeal.OpenPrice))
                            {
                                if (issnap || quot.Deal._flag.IsUpdateAll(MdcCSApi.QuotColumnDeal.OpenPrice))
                                {
                                    IBProxyServer.SRMTickPrice srmopen = new IBProxyServer.SRMTickPrice(this.Message, IBProxyServer.TickType.OPEN, quot.Deal.OpenPrice, 0, false);
                                    this.Session.Send(srmopen);
                                }
                            }

                            if (quot.Deal._flag.IsExistAll(MdcCSApi.QuotColumnDeal.HighestPrice))
                            {
                                if (issnap || quot.Deal._flag.IsUpdateAll(MdcCSApi.QuotColumnDeal.HighestPrice))
                                {
                                    IBProxyServer.SRMTickPrice srmhigh = new IBProxyServer.SRMTickPrice(this.Message, IBProxyServer.TickType.HIGH, quot.Deal.HighestPrice, 0, false);
                                    this.Session.Send(srmhigh);
                                }
                            }

                            if (quot.Deal._flag.IsExistAll(MdcCSApi.QuotColumnDeal.LowestPrice))
                            {
                                if (issnap || quot.Deal._flag.IsUpdateAll(MdcCSApi.QuotColumnDeal.LowestPrice))
                                {
                                    IBProxyServer.SRMTickPrice srmlow = new IBProxyServer.SRMTickPrice(this.Message, IBProxyServer.TickType.LOW, quot.Deal.LowestPrice, 0, false);
                                    this.Session.Send(srmlow);
                                }
                            }

                            // CLOSE is chosen as in the V100 branch: settlement first, with the
                            // previous close as fallback.
                            if (quot.Basic._flag.IsExistAll(MdcCSApi.QuotColumnBasic.PreSettlementPrice) &&
                                (issnap || quot.Basic._flag.IsUpdateAll(MdcCSApi.QuotColumnBasic.PreSettlementPrice)))
                            {
                                IBProxyServer.SRMTickPrice srmclose = new IBProxyServer.SRMTickPrice(this.Message, IBProxyServer.TickType.CLOSE, quot.Basic.PreSettlementPrice, 0, false);
                                this.Session.Send(srmclose);
                            }
                            else if (quot.Basic._flag.IsExistAll(MdcCSApi.QuotColumnBasic.PreClosePrice))
                            {
                                if (issnap || quot.Basic._flag.IsUpdateAll(MdcCSApi.QuotColumnBasic.PreClosePrice))
                                {
                                    IBProxyServer.SRMTickPrice srmclose = new IBProxyServer.SRMTickPrice(this.Message, IBProxyServer.TickType.CLOSE, quot.Basic.PreClosePrice, 0, false);
                                    this.Session.Send(srmclose);
                                }
                            }

                            // LAST carries the last price with the last volume and is sent when
                            // either of them changed.
                            if (quot.Deal._flag.IsExistAll(MdcCSApi.QuotColumnDeal.LastPrice | MdcCSApi.QuotColumnDeal.Volume)
                                && (issnap || quot.Deal._flag.IsUpdateSome(MdcCSApi.QuotColumnDeal.LastPrice | MdcCSApi.QuotColumnDeal.Volume)))
                            {
                                IBProxyServer.SRMTickPrice srmlast = new IBProxyServer.SRMTickPrice(this.Message, IBProxyServer.TickType.LAST, quot.Deal.LastPrice, quot.Deal.Volume, false);
                                this.Session.Send(srmlast);
                            }

                            // Total volume goes out as a VOLUME size tick; unlike the V100 layout,
                            // no RT_VOLUME string is built.
                            if (quot.Deal._flag.IsExistAll(MdcCSApi.QuotColumnDeal.TotalVolume))
                            {
                                if (issnap || quot.Deal._flag.IsUpdateAll(MdcCSApi.QuotColumnDeal.TotalVolume))
                                {
                                    IBProxyServer.SRMTickSize srmvolume = new IBProxyServer.SRMTickSize(this.Message, IBProxyServer.TickType.VOLUME, quot.Deal.TotalVolume);
                                    this.Session.Send(srmvolume);
                                }
                            }
                        }

                        // The snapshot end follows all ticks of the first quote in both layouts,
                        // and is also sent for a V100 session whose proxy lookup failed.
                        if (issnap)
                        {
                            IBProxyServer.SRMTickSnapshotEnd srmsnap = new IBProxyServer.SRMTickSnapshotEnd(this.Message);
                            this.Session.Send(srmsnap);
                            // 傳送報價快照到此結束的訊息.
                        }
                    }
                }
                catch
                {
                }
            }
        }
    }
}
