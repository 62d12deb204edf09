/*
 * Runs a tick history request for a local work item, limited by time range and tick count, through
 * MDCProxy.RequestTickHistoryWork. The constructor sets Retry, so the first HaWorking pass sends
 * the request. Success leaves the item in Suspend, where HaWorking no longer acts. Any exception
 * ends the item: it is logged, reported through the base's warning or error response, which passes
 * null to the local work, and the state becomes Remove.
 */
using System;
using MdcCSApi;

namespace MdcQM.Plugin.MDC
{
    public class MDCWorkRequestTickHistoryRemote : WorkRequestTickHistoryRemote
    {
        private MDCProxy Proxy_;

        public MDCWorkRequestTickHistoryRemote(MDCProxy proxy, WorkRequestTickHistoryLocal localWork) : base(localWork)
        {
            State = WorkState.Retry;
            Proxy_ = proxy;
            WriteLog(LogCenter.LogState.Information, string.Format("接受{0}的歷史Tick資料查詢, 參數 Exchange:{1} Symbol:{2} Time:{3}-{4} TickCount:{5}", LocalWork.Mine.UKey, LocalWork.Exchange, LocalWork.Symbol, LocalWork.StartTime, LocalWork.EndTime, LocalWork.TickCount));
        }

        public override void WriteLog(LogCenter.LogState logState, string logString)
        {
            if (Proxy_ != null)
            {
                Proxy_.WriteLog(logState, logString);
            }
        }

        public override void HaWorking()
        {
            if (State == WorkState.Retry)
            {
                try
                {
                    // This object is passed to the proxy. The state only becomes Suspend when the
                    // call completes without an exception.
                    Proxy_.RequestTickHistoryWork(this);
                    State = WorkState.Suspend;
                }
                catch (RuntimeErrorException e)
                {
                    // A request the provider denies maps to ResponseWarning, and every other
                    // result code maps to ResponseError.
                    if (e.Result == Result.RequestDenied)
                    {
                        WriteLog(LogCenter.LogState.Warning, string.Format("查詢歷史Tick資料失敗, 參數:[{0}], 失敗原因:[{1}]", LocalWork.ToString(), e.Message));
                        ResponseWarning(e.Message);
                    }
                    else
                    {
                        WriteLog(LogCenter.LogState.Error, string.Format("查詢歷史Tick資料失敗, 參數:[{0}], 失敗原因:[{1}]", LocalWork.ToString(), e.Message));
                        ResponseError(e.Message);
                    }
                    // This repeats the Remove already set inside ResponseWarning and
                    // ResponseError.
                    State = WorkState.Remove;
                }
                catch (Exception e)
                {
                    WriteLog(LogCenter.LogState.Error, string.Format("查詢歷史Tick資料失敗, 參數:[{0}], 失敗原因:[{1}]", LocalWork.ToString(), e.Message));
                    ResponseError(e.Message);
                    State = WorkState.Remove;
                }
            }
        }

        public override IProxy Mine
        {
            get
            {
                return Proxy_;
            }
        }
    }
}
