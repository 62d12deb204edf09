/*
 * Base for remote tick history work, starting in NotStart. Response, ResponseWarning and
 * ResponseError each finish the item the same way: they log, call the local work's AsyncResponse,
 * set Remove and raise the runner. Only the two failure paths send null instead of ticks.
 */
namespace MdcQM
{
    public abstract class WorkRequestTickHistoryRemote : WorkRequestRemoteBase<WorkRequestTickHistoryLocal, WorkRequestTickHistoryRemote>
    {
        public WorkRequestTickHistoryRemote(WorkRequestTickHistoryLocal localWork) : base("歷史Tick資料查詢", localWork) //歷史Tick資料查詢
        {
            State = WorkState.NotStart;
        }

        /// <summary>
        /// ticks must be non-null, since ticks.Length is read for the log line.
        /// </summary>
        public void Response(Tick[] ticks)
        {
            WriteLog(LogCenter.LogState.Information, string.Format("回應 {0} 的歷史Tick查詢, 筆數:{1}, 查詢資訊:[{2}]", LocalWork.Mine.UKey, ticks.Length, LocalWork.ToString()));
            LocalWork.AsyncResponse(ticks);
            State = WorkState.Remove;
            Runner.Raise();
        }

        public void ResponseWarning(string ErrorMessage)
        {
            WriteLog(LogCenter.LogState.Warning, string.Format("回應 {0} 的歷史Tick查詢失敗, 原因:{1}, 查詢資訊:[{2}]", LocalWork.Mine.UKey, ErrorMessage, LocalWork.ToString()));
            // A failure reaches the local work as a null array, which is different from a
            // zero-length result.
            LocalWork.AsyncResponse(null);
            State = WorkState.Remove;
            Runner.Raise();
        }

        public void ResponseError(string ErrorMessage)
        {
            WriteLog(LogCenter.LogState.Error, string.Format("回應 {0} 的歷史Tick查詢失敗, 原因:{1}, 查詢資訊:[{2}]", LocalWork.Mine.UKey, ErrorMessage, LocalWork.ToString()));
            // This differs from ResponseWarning only in logging at Error level.
            LocalWork.AsyncResponse(null);
            State = WorkState.Remove;
            Runner.Raise();
        }

        public override string ToString()
        {
            //處理本地端要求的歷史Tick資料查詢
            return string.Format("處理本地端要求的歷史Tick資料查詢, 參數: 交易所={0}, 商品={1}, 時間(UTC)={2}-{3}, 筆數={4}", LocalWork.Exchange, LocalWork.Symbol, LocalWork.StartTime, LocalWork.EndTime, LocalWork.TickCount);
        }
    }
}
