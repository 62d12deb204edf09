/*
 * Turns a client's historical-bar request into a local work item; the constructor derives
 * exchange, symbol, time range and bar type from the message. On each pass, HaWorking asks the
 * parent proxy for the history and maps the result to a state. Once AsyncResponse has stored the
 * bars and set Resume, the next pass builds an SRMHistoricalData from them, sends it on the
 * session and marks the item for removal.
 */
using System;

using IBProxyServer;
using MdcQM;

namespace MdcQM.Plugin.IB
{
    public class IBWorkRequestHistoryLocal : WorkRequestHistoryLocal
    {
        IBProxy Proxy_;
        IBProxyServer.IBSession Session_;
        IBProxyServer.CRMRequestHistoricalData Message_;

        public IBWorkRequestHistoryLocal(IBProxy proxy, IBProxyServer.IBSession session, IBProxyServer.CRMRequestHistoricalData message)
        {
            Proxy_ = proxy;
            Session_ = session;
            Message_ = message;

            Exchange = Message_.Exchange;
            Symbol = IBToolkit.GetSymbol(message.LocalSymbol, message.Symbol);

            EndTime = IBServer.ToDateTime(Message_.EndDateTime);
            // The start is never read from the message: it is the end time minus the duration
            // parsed from the duration string.
            StartTime = EndTime - IBServer.ToTimeSpan(Message_.DurationString);

            // Tick is the default. It stays when the setting does not split into exactly two words
            // or when its unit is not seconds or minutes. Example: "5 mins" gives Minute, while
            // "30 secs" and "1 day" stay Tick.
            BarType = BarType.Tick;
            string[] strs = message.BarSizeSetting.Split(' ');
            if (strs.Length == 2)
            {
                switch (strs[1])
                {
                    case "sec":
                    case "secs":
                        BarType = BarType.Tick;
                        break;
                    case "min":
                    case "mins":
                        BarType = BarType.Minute;
                        break;
                }
            }

            WriteLog(LogCenter.LogState.Information, String.Format("發出歷史資料查詢 UKey:{0}-{1}-{2} Ext:[{3}]",
                Proxy_.Profile.Key, Session_.SessionId, Message_.ReqId, Message_.ToString()));
        }

        /// <summary>
        /// Prefers LocalSymbol, then Symbol, and otherwise returns an empty string; it never
        /// returns null.
        /// </summary>
        public static string GetSymbol(CRMRequestHistoricalData message)
        {
            if (!String.IsNullOrEmpty(message.LocalSymbol))
            {
                return message.LocalSymbol;
            }
            if (!String.IsNullOrEmpty(message.Symbol))
            {
                return message.Symbol;
            }
            return String.Empty;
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
                        // Next and RetryLater leave the item to be requested again on a later
                        // pass, and Done and Reject end it. AcceptAsyncWait parks the item in
                        // Suspend until AsyncResponse moves it to Resume. Any other result leaves
                        // the state unchanged.
                        switch (p.RequestHistory(this))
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
                        // Remove is set first, so the runner drops the item on its next pass and
                        // the reply is not built again.
                        State = WorkState.Remove;

                        SRMHistoricalData msg = new SRMHistoricalData(Message_);
                        // Both bounds are formatted from the derived times, so the start reflects
                        // the computed range and not text sent by the client.
                        msg.StartDateStr = this.StartTime.ToString("yyyyMMdd HH:mm:ss");
                        msg.EndDateStr = this.EndTime.ToString("yyyyMMdd HH:mm:ss");
                        // A null array still sends a reply, one with no bars.
                        if (this.Candlesticks != null)
                        {
                            foreach (Candlestick bar in this.Candlesticks)
                            {
                                SRMHistoricalData.BarItem item = new SRMHistoricalData.BarItem();
                                item.Date = IBServer.DateTimeToLong(bar.Time);
                                item.Open = bar.Open;
                                item.High = bar.High;
                                item.Low = bar.Low;
                                item.Close = bar.Close;
                                item.Volume = bar.Volume;
                                // Fields with no local source get fixed values: no gaps, and -1
                                // for WAP and for bar count.
                                item.HasGaps = false;
                                item.WAP = -1;
                                item.BarCount = -1;
                                msg.Bars.Add(item);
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
