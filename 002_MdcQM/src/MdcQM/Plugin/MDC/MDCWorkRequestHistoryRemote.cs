/*
 * Runs a candlestick history request for a local work item through MDCProxy.RequestHistoryWork.
 * The item starts in Retry, so the first HaWorking pass makes the request. If the call returns,
 * the item moves to Suspend and later passes do nothing. If the call throws, the failure is logged
 * and reported to the local side through the base ResponseWarning or ResponseError, and the item
 * ends in Remove. It is not retried.
 */
using System;
using MdcCSApi;

namespace MdcQM.Plugin.MDC
{
    public class MDCWorkRequestHistoryRemote : WorkRequestHistoryRemote
    {
        private MDCProxy Proxy_;

        public MDCWorkRequestHistoryRemote(MDCProxy proxy, WorkRequestHistoryLocal localWork) : base(localWork)
        {
            State = WorkState.Retry;
            Proxy_ = proxy;
            WriteLog(LogCenter.LogState.Information, string.Format("接受{0}的歷史資料查詢, 參數 Exchange:{1} Symbol:{2} Type:{3} Time:{4}-{5}", LocalWork.Mine.UKey, LocalWork.Exchange, LocalWork.Symbol, LocalWork.BarType, LocalWork.StartTime, LocalWork.EndTime));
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
                    // The work item itself is given to the proxy. Suspend is set only if this call
                    // returns without throwing.
                    Proxy_.RequestHistoryWork(this);
                    State = WorkState.Suspend;
                }
                catch (RuntimeErrorException e)
                {
                    // A request the provider denies is reported at warning level, and any other result
                    // code at error level.
                    if (e.Result == Result.RequestDenied)
                    {
                        WriteLog(LogCenter.LogState.Warning, string.Format("查詢歷史資料失敗, 參數:[{0}], 失敗原因:[{1}]", LocalWork.ToString(), e.Message));
                        ResponseWarning(e.Message);
                    }
                    else
                    {
                        WriteLog(LogCenter.LogState.Error, string.Format("查詢歷史資料失敗, 參數:[{0}], 失敗原因:[{1}]", LocalWork.ToString(), e.Message));
                        ResponseError(e.Message);
                    }
                    // ResponseWarning and ResponseError already set Remove. Setting it here as
                    // well ends the item on either branch.
                    State = WorkState.Remove;
                }
                catch (Exception e)
                {
                    WriteLog(LogCenter.LogState.Error, string.Format("查詢歷史資料失敗, 參數:[{0}], 失敗原因:[{1}]", LocalWork.ToString(), e.Message));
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
