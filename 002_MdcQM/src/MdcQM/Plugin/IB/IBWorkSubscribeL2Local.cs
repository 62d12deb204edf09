/*
 * Serves one market depth subscription for an exchange and symbol taken from an IB market depth
 * request, and sends each queued depth quote to every client request attached to it. The outer
 * class first asks the proxy's parent to subscribe through SubscribeSymbolL2 and sets its State
 * from the reply. Once State is Resume, it drains the Quots queue and hands each quote to a copy
 * of the Items collection; both are read inside Map.Lock. Each nested IBSubItem ties one session
 * and its request to the subscription. It turns quotes into SRMMarketDepth messages: Insert
 * messages for the first quote it sees, then Update or Remove messages for every requested row on
 * later quotes. Keys built here identify the subscription by profile, symbol key and level, and
 * each sub item by session id and request id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using MdcCSApi;

using MdcQM.Core;

using static MdcQM.LogCenter;

namespace MdcQM.Plugin.IB
{
    /// <summary>
    /// Specialises the L2 subscription work item for the IB plugin: it holds the proxy, routes
    /// logging through it, filters quotes before they are queued, and drives its own
    /// subscribe-then-deliver cycle through HaWorking.
    /// </summary>
    public class IBWorkSubscribeL2Local : WorkSubscribeL2Local
    {
        /// <summary>
        /// Exchange and Symbol are derived here exactly as MakeSymbolKey derives them, so a key
        /// computed from a request matches the instance built from that same request.
        /// </summary>
        public IBWorkSubscribeL2Local(IBProxy proxy, IBProxyServer.CRMRequestMarketDepth Message)
        {
            // Must be set before WriteLog, UniqueKey, HaWorking or Mine run, since each of them
            // dereferences Proxy.
            Proxy = proxy;

            Exchange = Message.Exchange;
            // SecType is mapped to a commodity category by IBToolkit; the raw SecType is not kept
            // on this object.
            Category = IBToolkit.IBCategory2CommodityCategory(Message.SecType);
            // GetSymbol gets both LocalSymbol and Symbol and picks the one used as Symbol;
            // MakeSymbolKey passes the same two arguments, which keeps the two in step.
            Symbol = IBToolkit.GetSymbol(Message.LocalSymbol, Message.Symbol);
        }

        /// <summary>
        /// Lets a symbol key be computed from a request alone, before any work item exists for it.
        /// </summary>
        static public string MakeSymbolKey(IBProxyServer.CRMRequestMarketDepth message)
        {
            // Passes the request's exchange, the symbol chosen by GetSymbol and the literal 2 to
            // the inherited three-argument MakeSymbolKey.
            return MakeSymbolKey(message.Exchange, IBToolkit.GetSymbol(message.LocalSymbol, message.Symbol), 2);
        }

        /// <summary>
        /// Keys one client request by joining the session id and request id with a hyphen, so
        /// session 7 with request 42 gives "7-42". Two sessions that reuse the same request id
        /// still get different keys because their session ids differ.
        /// </summary>
        static public string MakeUniqueKey(int sessionId, int reqId)
        {
            return string.Format("{0}-{1}", sessionId, reqId);
        }

        /// <summary>
        /// Assigned only by the constructor, because the setter is private.
        /// </summary>
        public IBProxy Proxy { get; private set; }

        /// <summary>
        /// Sends every log line written by this work item to the proxy's WriteLog with the same
        /// state and text.
        /// </summary>
        public override void WriteLog(LogState logState, string logString)
        {
            Proxy.WriteLog(logState, logString);
        }

        /// <summary>
        /// Decides whether an incoming quote is queued for processing. The very first quote, when
        /// LastQuot is still null, is always accepted so a snapshot can be built. After that, a
        /// quote is accepted only when its depth Update flag is not empty.
        /// </summary>
        protected override bool QuotCanProcess(MdcCSApi.Mdcs_Quotation Quotation)
        {
            if (LastQuot == null)
                return true;

            // Quotes with no depth update are dropped once a previous quote exists. They reach no client.
            return Quotation.Depth._flag.Update != 0;
        }

        /// <summary>
        /// Joins the proxy profile key, SymbolKey and Level with colons. The same symbol subscribed
        /// through two proxy profiles therefore yields two distinct keys. For profile "A", the key
        /// reads "A:", then the symbol key, a colon and the level.
        /// </summary>
        public override String UniqueKey
        {
            get
            {
                return string.Format("{0}:{1}:{2}", Proxy.Profile.Key, SymbolKey, Level);
            }
        }

        /// <summary>
        /// Runs one step of the work item's state machine. NotStart and Retry send the subscription
        /// request and Resume delivers queued quotes. Any other state does nothing in this method.
        /// </summary>
        public override void HaWorking()
        {
            switch (State)
            {
                // NotStart and Retry share one path, so a retry repeats the subscribe call from
                // the start.
                case WorkState.NotStart:
                case WorkState.Retry:
                    // Records send activity on the proxy before the subscription request goes out.
                    Proxy.RaiseLastSend();
                    // Parent is cast to IRemoteQuotationRequest, and the cast throws
                    // InvalidCastException if Parent does not implement it. The returned
                    // WorkResult alone decides the next State.
                    switch (((IRemoteQuotationRequest)Proxy.Parent).SubscribeSymbolL2(this))
                    {
                        // Next and RetryLater both leave the item in Retry, so the next HaWorking
                        // call subscribes again.
                        case WorkResult.Next:
                            State = WorkState.Retry;
                            break;
                        // Done and Reject both move to Remove; this method does nothing more for
                        // an item in that state.
                        case WorkResult.Done:
                        case WorkResult.Reject:
                            State = WorkState.Remove;
                            break;
                        case WorkResult.RetryLater:
                            State = WorkState.Retry;
                            break;
                        // Accepted with the answer to come later, so the item waits in Suspend. A
                        // WorkResult value not listed in this switch leaves State unchanged.
                        case WorkResult.AcceptAsyncWait:
                            State = WorkState.Suspend;
                            // Logged only on AcceptAsyncWait, at Information level, with the
                            // exchange and symbol.
                            WriteLog(LogState.Information, string.Format("發出L2訂閱, 商品 {0}:{1}", Exchange, Symbol));
                            break;
                    }
                    break;

                // Drains every quote queued so far in one call. State is not changed here, so
                // later calls in Resume drain whatever has arrived since.
                case WorkState.Resume:
                    {
                        // Set only inside the lock lambda when the queue is found empty; that is
                        // the only way the loop below ends.
                        bool empty = false;

                        while (empty == false)
                        {
                            // Reset on each pass so a quote from the previous pass is never handed
                            // out twice.
                            Mdcs_Quotation snap = null;

                            // Takes one quote per pass inside Map.Lock; delivery happens after the
                            // lambda returns, outside the lock.
                            Map.Lock(Quots, (s) =>
                            {
                                if (s.Count > 0)
                                    snap = s.Dequeue();
                                else
                                    empty = true;
                            });

                            // When the queue was empty, no quote was taken and the loop condition
                            // then ends the loop.
                            if (empty == false)
                            {
                                // Stays null when Items is empty, which skips delivery. The quote
                                // already dequeued is then dropped, not requeued.
                                SubItemBase[] items = null;

                                // Copies the current sub items into an array inside Map.Lock and
                                // iterates the copy outside it. An item removed from Items while
                                // quotes are being sent therefore does not disturb this iteration.
                                Map.Lock(Items, (s) =>
                                {
                                    if (s.Count > 0)
                                    {
                                        // Sized from the count read inside the same lock, so
                                        // CopyTo fills it exactly.
                                        items = new SubItemBase[s.Count];
                                        s.Values.CopyTo(items, 0);
                                    }
                                });

                                // multi-thread issue: SubscribeSymbolL1 item immediate Remove.
                                if (items != null)
                                {
                                    // Every sub item receives the same quote object, in the order
                                    // the dictionary values were copied. For IBSubItem instances,
                                    // Process catches its own exceptions, so one failing session
                                    // does not stop delivery to the rest.
                                    items.ToList().ForEach(s => s.Process(snap));

                                    // Receive activity is recorded once per delivered quote, and
                                    // only when at least one sub item existed to receive it.
                                    Proxy.RaiseLastRecv();
                                }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the same object as Proxy, typed as IProxy.
        /// </summary>
        public override IProxy Mine
        {
            get { return Proxy; }
        }

        #region ***** IBSubItem class *****

        /// <summary>
        /// Represents one client market depth request attached to the subscription. It remembers
        /// which session asked and what was asked, and turns each delivered quote into depth
        /// messages for that session alone.
        /// </summary>
        public class IBSubItem : SubItemBase
        {
            /// <summary>
            /// parent goes to SubItemBase; session and message are stored as given and never
            /// replaced afterwards.
            /// </summary>
            public IBSubItem(WorkSubscribeLocalBase parent, IBProxyServer.IBSession session, IBProxyServer.CRMRequestMarketDepth message)
                : base(parent)
            {
                Session = session;
                Message = message;
            }

            /// <summary>
            /// Destination for every message this item sends.
            /// </summary>
            public IBProxyServer.IBSession Session { get; private set; }

            /// <summary>
            /// Supplies ReqId for the key and NumRows, which limits how many depth rows are sent;
            /// the whole request is also passed into every SRMMarketDepth built here.
            /// </summary>
            public IBProxyServer.CRMRequestMarketDepth Message { get; private set; }

            public override string UniqueKey
            {
                // Built by the outer MakeUniqueKey, so the form is the session id, a hyphen and
                // the request id.
                get { return MakeUniqueKey(Session.SessionId, Message.ReqId); }
            }

            /// <summary>
            /// Turns one quote into depth messages. The first call sends Insert messages for the
            /// levels present. Every later call sends, for each requested row, an Update when the
            /// level is present and a Remove when it is absent. Rows are zero-based, so level n
            /// goes out at position n-1. At most 20 levels are handled, whatever NumRows says.
            /// </summary>
            public override void Process(Mdcs_Quotation quot)
            {
                // Any exception raised while building or sending messages is caught and discarded
                // below. Messages already sent for this quote stay sent, the remaining rows for it
                // are skipped, and nothing is logged.
                try
                {
                    // Captures whether this is the first quote before the flag changes on the next
                    // line.
                    bool snapState = SnapSended == false;

                    // Set before any send, so if the first quote throws part way through, later
                    // quotes still take the Update/Remove path instead of repeating the Inserts.
                    SnapSended = true;

                    // Snapshot branch: levels whose price flag is absent are skipped, not removed.
                    // Example: NumRows 3, with bid levels 1-2 and ask levels 1-3 flagged, sends
                    // Insert bid at 0 and 1 and Insert ask at 0, 1 and 2, five messages in all.
                    if (snapState == true)
                    {
                        // A NumRows of zero or less sends nothing in either branch, yet SnapSended
                        // is already true, so the next quote takes the update branch.
                        if (Message.NumRows >= 1)
                        {
                            // Only the price flag is tested; the matching volume is read and sent
                            // without its own flag being checked, and it is cast to int first.
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice1))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 0, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice1, (int)quot.Depth.BidVolume1));

                            // Ask side of the same row. Bid and ask are tested independently, so a
                            // one-sided book still inserts its side.
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice1))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 0, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice1, (int)quot.Depth.AskVolume1));
                        }

                        // Level 2 goes out at position 1 and only when at least two rows were
                        // requested.
                        if (Message.NumRows >= 2)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice2))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 1, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice2, (int)quot.Depth.BidVolume2));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice2))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 1, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice2, (int)quot.Depth.AskVolume2));
                        }

                        // With NumRows 2, this block and every later one are skipped, so at most
                        // four Inserts go out.
                        if (Message.NumRows >= 3)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice3))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 2, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice3, (int)quot.Depth.BidVolume3));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice3))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 2, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice3, (int)quot.Depth.AskVolume3));
                        }

                        // Level 4 maps to position 3. The same pattern repeats up to level 20,
                        // with the level number in both the flag name and the field names.
                        if (Message.NumRows >= 4)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice4))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 3, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice4, (int)quot.Depth.BidVolume4));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice4))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 3, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice4, (int)quot.Depth.AskVolume4));
                        }

                        // With NumRows 5, this is the last block that can send; the snapshot then
                        // holds at most ten Inserts.
                        if (Message.NumRows >= 5)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice5))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 4, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice5, (int)quot.Depth.BidVolume5));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice5))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 4, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice5, (int)quot.Depth.AskVolume5));
                        }

                        // Position 5 is reached only when NumRows is 6 or more.
                        if (Message.NumRows >= 6)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice6))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 5, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice6, (int)quot.Depth.BidVolume6));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice6))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 5, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice6, (int)quot.Depth.AskVolume6));
                        }

                        // Level 7 at position 6. Each side still needs its own price flag.
                        if (Message.NumRows >= 7)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice7))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 6, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice7, (int)quot.Depth.BidVolume7));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice7))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 6, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice7, (int)quot.Depth.AskVolume7));
                        }

                        // Level 8 at position 7.
                        if (Message.NumRows >= 8)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice8))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 7, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice8, (int)quot.Depth.BidVolume8));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice8))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 7, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice8, (int)quot.Depth.AskVolume8));
                        }

                        // Level 9 at position 8.
                        if (Message.NumRows >= 9)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice9))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 8, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice9, (int)quot.Depth.BidVolume9));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice9))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 8, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice9, (int)quot.Depth.AskVolume9));
                        }

                        // With NumRows 10, the snapshot stops after this block, giving at most 20
                        // Insert messages.
                        if (Message.NumRows >= 10)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice10))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 9, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice10, (int)quot.Depth.BidVolume10));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice10))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 9, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice10, (int)quot.Depth.AskVolume10));
                        }

                        // Level 11 at position 10. Rows from here on are sent only for requests
                        // asking for more than ten rows.
                        if (Message.NumRows >= 11)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice11))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 10, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice11, (int)quot.Depth.BidVolume11));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice11))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 10, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice11, (int)quot.Depth.AskVolume11));
                        }

                        // Level 12 at position 11.
                        if (Message.NumRows >= 12)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice12))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 11, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice12, (int)quot.Depth.BidVolume12));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice12))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 11, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice12, (int)quot.Depth.AskVolume12));
                        }

                        // Level 13 at position 12.
                        if (Message.NumRows >= 13)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice13))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 12, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice13, (int)quot.Depth.BidVolume13));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice13))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 12, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice13, (int)quot.Depth.AskVolume13));
                        }

                        // Level 14 at position 13.
                        if (Message.NumRows >= 14)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice14))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 13, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice14, (int)quot.Depth.BidVolume14));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice14))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 13, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice14, (int)quot.Depth.AskVolume14));
                        }

                        // Level 15 at position 14.
                        if (Message.NumRows >= 15)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice15))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 14, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice15, (int)quot.Depth.BidVolume15));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice15))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 14, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice15, (int)quot.Depth.AskVolume15));
                        }

                        // Level 16 at position 15.
                        if (Message.NumRows >= 16)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice16))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 15, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice16, (int)quot.Depth.BidVolume16));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice16))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 15, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice16, (int)quot.Depth.AskVolume16));
                        }

                        // Level 17 at position 16.
                        if (Message.NumRows >= 17)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice17))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 16, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice17, (int)quot.Depth.BidVolume17));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice17))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 16, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice17, (int)quot.Depth.AskVolume17));
                        }

                        // Level 18 at position 17.
                        if (Message.NumRows >= 18)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice18))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 17, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice18, (int)quot.Depth.BidVolume18));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice18))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 17, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice18, (int)quot.Depth.AskVolume18));
                        }

                        // Level 19 at position 18.
                        if (Message.NumRows >= 19)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice19))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 18, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice19, (int)quot.Depth.BidVolume19));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice19))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 18, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice19, (int)quot.Depth.AskVolume19));
                        }

                        // Position 19 is the highest this method ever sends. A request with
                        // NumRows above 20 gets nothing beyond it, so a full snapshot is at most
                        // 40 Inserts.
                        if (Message.NumRows >= 20)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice20))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 19, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice20, (int)quot.Depth.BidVolume20));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice20))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 19, IBProxyServer.SRMMarketDepth.EOperation.Insert, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice20, (int)quot.Depth.AskVolume20));
                        }
                    }
                    else
                    {
                        // Update branch: each of the first min(NumRows, 20) rows produces exactly
                        // two messages, one per side, so NumRows 5 always yields ten messages per
                        // quote. Continuing the snapshot example, a next quote flagging only bid
                        // level 1 and ask levels 1-3 sends Update bid 0, Remove bid 1 and Remove
                        // bid 2, then Update ask 0, 1 and 2.
                        if (Message.NumRows >= 1)
                        {
                            // A present level is sent as an Update with the quote's price and
                            // int-cast volume at the position the Insert used; an absent one is
                            // sent as a Remove with price 0d and size 0.
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice1))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 0, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice1, (int)quot.Depth.BidVolume1));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 0, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Bid, 0d, 0));

                            // The ask side of row 1 is decided independently of the bid side above
                            // it.
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice1))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 0, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice1, (int)quot.Depth.AskVolume1));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 0, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Ask, 0d, 0));
                        }

                        // Position 1 gets an Update or a Remove on every quote, even when nothing
                        // about it changed since the previous quote.
                        if (Message.NumRows >= 2)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice2))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 1, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice2, (int)quot.Depth.BidVolume2));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 1, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Bid, 0d, 0));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice2))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 1, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice2, (int)quot.Depth.AskVolume2));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 1, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Ask, 0d, 0));
                        }

                        // Level 3 at position 2; with NumRows 3 this block ends the update branch
                        // after six messages.
                        if (Message.NumRows >= 3)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice3))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 2, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice3, (int)quot.Depth.BidVolume3));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 2, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Bid, 0d, 0));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice3))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 2, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice3, (int)quot.Depth.AskVolume3));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 2, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Ask, 0d, 0));
                        }

                        // Level 4 at position 3.
                        if (Message.NumRows >= 4)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice4))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 3, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice4, (int)quot.Depth.BidVolume4));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 3, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Bid, 0d, 0));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice4))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 3, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice4, (int)quot.Depth.AskVolume4));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 3, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Ask, 0d, 0));
                        }

                        // Level 5 at position 4.
                        if (Message.NumRows >= 5)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice5))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 4, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice5, (int)quot.Depth.BidVolume5));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 4, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Bid, 0d, 0));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice5))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 4, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice5, (int)quot.Depth.AskVolume5));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 4, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Ask, 0d, 0));
                        }

                        // A level that no quote ever flags still produces a Remove on both sides
                        // at every quote. For example, NumRows 6 with only five levels flagged
                        // sends Remove bid 5 and Remove ask 5 each time.
                        if (Message.NumRows >= 6)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice6))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 5, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice6, (int)quot.Depth.BidVolume6));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 5, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Bid, 0d, 0));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice6))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 5, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice6, (int)quot.Depth.AskVolume6));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 5, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Ask, 0d, 0));
                        }

                        // Level 7 at position 6.
                        if (Message.NumRows >= 7)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice7))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 6, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice7, (int)quot.Depth.BidVolume7));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 6, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Bid, 0d, 0));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice7))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 6, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice7, (int)quot.Depth.AskVolume7));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 6, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Ask, 0d, 0));
                        }

                        // Level 8 at position 7.
                        if (Message.NumRows >= 8)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice8))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 7, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice8, (int)quot.Depth.BidVolume8));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 7, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Bid, 0d, 0));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice8))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 7, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice8, (int)quot.Depth.AskVolume8));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 7, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Ask, 0d, 0));
                        }

                        // Level 9 at position 8.
                        if (Message.NumRows >= 9)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice9))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 8, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice9, (int)quot.Depth.BidVolume9));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 8, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Bid, 0d, 0));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice9))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 8, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice9, (int)quot.Depth.AskVolume9));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 8, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Ask, 0d, 0));
                        }

                        // With NumRows 10, this is the last block, so each later quote sends
                        // exactly 20 messages.
                        if (Message.NumRows >= 10)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice10))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 9, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice10, (int)quot.Depth.BidVolume10));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 9, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Bid, 0d, 0));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice10))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 9, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice10, (int)quot.Depth.AskVolume10));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 9, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Ask, 0d, 0));
                        }

                        // Level 11 at position 10.
                        if (Message.NumRows >= 11)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice11))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 10, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice11, (int)quot.Depth.BidVolume11));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 10, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Bid, 0d, 0));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice11))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 10, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice11, (int)quot.Depth.AskVolume11));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 10, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Ask, 0d, 0));
                        }

                        // Level 12 at position 11.
                        if (Message.NumRows >= 12)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice12))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 11, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice12, (int)quot.Depth.BidVolume12));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 11, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Bid, 0d, 0));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice12))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 11, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice12, (int)quot.Depth.AskVolume12));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 11, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Ask, 0d, 0));
                        }

                        // Level 13 at position 12.
                        if (Message.NumRows >= 13)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice13))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 12, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice13, (int)quot.Depth.BidVolume13));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 12, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Bid, 0d, 0));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice13))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 12, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice13, (int)quot.Depth.AskVolume13));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 12, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Ask, 0d, 0));
                        }

                        // Level 14 at position 13.
                        if (Message.NumRows >= 14)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice14))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 13, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice14, (int)quot.Depth.BidVolume14));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 13, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Bid, 0d, 0));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice14))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 13, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice14, (int)quot.Depth.AskVolume14));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 13, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Ask, 0d, 0));
                        }

                        // Level 15 at position 14.
                        if (Message.NumRows >= 15)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice15))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 14, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice15, (int)quot.Depth.BidVolume15));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 14, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Bid, 0d, 0));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice15))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 14, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice15, (int)quot.Depth.AskVolume15));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 14, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Ask, 0d, 0));
                        }

                        // Level 16 at position 15.
                        if (Message.NumRows >= 16)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice16))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 15, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice16, (int)quot.Depth.BidVolume16));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 15, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Bid, 0d, 0));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice16))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 15, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice16, (int)quot.Depth.AskVolume16));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 15, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Ask, 0d, 0));
                        }

                        // Level 17 at position 16.
                        if (Message.NumRows >= 17)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice17))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 16, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice17, (int)quot.Depth.BidVolume17));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 16, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Bid, 0d, 0));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice17))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 16, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice17, (int)quot.Depth.AskVolume17));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 16, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Ask, 0d, 0));
                        }

                        // Level 18 at position 17.
                        if (Message.NumRows >= 18)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice18))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 17, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice18, (int)quot.Depth.BidVolume18));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 17, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Bid, 0d, 0));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice18))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 17, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice18, (int)quot.Depth.AskVolume18));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 17, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Ask, 0d, 0));
                        }

                        // Level 19 at position 18.
                        if (Message.NumRows >= 19)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice19))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 18, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice19, (int)quot.Depth.BidVolume19));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 18, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Bid, 0d, 0));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice19))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 18, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice19, (int)quot.Depth.AskVolume19));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 18, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Ask, 0d, 0));
                        }

                        // Last row handled: any NumRows of 20 or more yields exactly 40 messages
                        // per later quote, and rows past position 19 are never touched.
                        if (Message.NumRows >= 20)
                        {
                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.BidPrice20))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 19, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Bid, quot.Depth.BidPrice20, (int)quot.Depth.BidVolume20));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 19, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Bid, 0d, 0));

                            if (quot.Depth._flag.IsExistAll(QuotColumnDepth.AskPrice20))
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 19, IBProxyServer.SRMMarketDepth.EOperation.Update, IBProxyServer.SRMMarketDepth.ESide.Ask, quot.Depth.AskPrice20, (int)quot.Depth.AskVolume20));
                            else
                                Session.Send(new IBProxyServer.SRMMarketDepth(Message, 19, IBProxyServer.SRMMarketDepth.EOperation.Remove, IBProxyServer.SRMMarketDepth.ESide.Ask, 0d, 0));
                        }
                    }
                }
                catch
                {
                }
            }
        }

        #endregion
    }
}
