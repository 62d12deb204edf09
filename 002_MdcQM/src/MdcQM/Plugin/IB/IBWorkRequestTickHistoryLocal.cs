/*
 * Turns a client's historical-tick request into a local work item; the constructor copies
 * exchange, symbol, both time bounds and the tick count from the message. HaWorking requests the
 * ticks from the parent proxy and maps the result to a state. After AsyncResponse has stored the
 * ticks and set Resume, the next pass sends one SRMHistoricalTick with every tick, flagged done,
 * and marks the item for removal.
 */
using System;

using IBProxyServer;
using MdcQM;

namespace MdcQM.Plugin.IB
{
    public class IBWorkRequestTickHistoryLocal : WorkRequestTickHistoryLocal
    {
        IBProxy Proxy_;
        IBProxyServer.IBSession Session_;
        IBProxyServer.CRMReqHistoricalTicks Message_;

        public IBWorkRequestTickHistoryLocal(IBProxy proxy, IBProxyServer.IBSession session, IBProxyServer.CRMReqHistoricalTicks message)
        {
            Proxy_ = proxy;
            Session_ = session;
            Message_ = message;

            Exchange = Message_.Contract.Exchange;
            Symbol = IBToolkit.GetSymbol(message.Contract.LocalSymbol, message.Contract.Symbol);

            EndTime = IBServer.ToDateTime(Message_.EndDateTime);
            // Unlike the bar request, both ends of the range come straight from the message.
            StartTime = IBServer.ToDateTime(Message_.StartDateTime);
            TickCount = Message_.NumberOfTicks;

            WriteLog(LogCenter.LogState.Information, String.Format("發出歷史Tick資料查詢 UKey:{0}-{1}-{2} Ext:[{3}]",
                Proxy_.Profile.Key, Session_.SessionId, Message_.ReqId, Message_.ToString()));
        }


        public override void WriteLog(LogCenter.LogState logState, string logString)
        {
            // Without a proxy the message is dropped.
            if (Proxy_ != null)
            {
                Proxy_.WriteLog(logState, logString);
            }
        }


        public override void HaWorking()
        {
            IRemoteQuotationRequest p;
            switch (State)
            {
                case WorkState.NotStart:
                case WorkState.Retry:
                    {
                        Proxy_.RaiseLastSend();
                        p = Proxy_.Parent;
                        // Next and RetryLater retry on a later pass, Done and Reject remove the
                        // item, and AcceptAsyncWait suspends it until AsyncResponse; any other
                        // result leaves the state unchanged.
                        switch (p.RequestTickHistory(this))
                        {
                            default:
                                break;
                            case WorkResult.Next:
                                State = WorkState.Retry;
                                break;
                            case WorkResult.Done:
                            case WorkResult.Reject:
                                State = WorkState.Remove;
                                break;
                            case WorkResult.RetryLater:
                                State = WorkState.Retry;
                                break;
                            case WorkResult.AcceptAsyncWait:
                                State = WorkState.Suspend;
                                break;
                        }
                    }
                    break;

                case WorkState.Resume:
                    {
                        // Remove is set before sending, so the runner drops the item on its next
                        // pass.
                        State = WorkState.Remove;

                        SRMHistoricalTick msg = new SRMHistoricalTick(Message_);
                        // Every reply is flagged done, so the whole result goes out in this single
                        // message.
                        msg.Done = true;
                        // A null array still sends an empty message flagged done.
                        if (this.Ticks != null)
                        {
                            foreach (Tick x in this.Ticks)
                            {
                                SRMHistoricalTick.TickItem item = new SRMHistoricalTick.TickItem();
                                item.Date = IBServer.DateTimeToLong(x.Time);
                                item.Price = x.Price;
                                // Each tick keeps only its time, price and volume.
                                item.Volume = (uint)x.Volume;
                                msg.Ticks.Add(item);
                            }
                        }
                        Session_.Send(msg);
                        Proxy_.RaiseLastRecv();
                    }
                    break;
                default:
                case WorkState.Suspend:
                    break;
            }
        }

        public override IProxy Mine
        {
            get { return Proxy_; }
        }
    }
}
