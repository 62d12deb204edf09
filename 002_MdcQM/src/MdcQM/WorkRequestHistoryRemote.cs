/*
 * Base for remote candlestick history work, starting in NotStart. Its three response methods each
 * log, answer the local work through AsyncResponse, set Remove and raise the runner. They differ
 * only in log level and in passing the candlesticks or null.
 */
namespace MdcQM
{
    public abstract class WorkRequestHistoryRemote : WorkRequestRemoteBase<WorkRequestHistoryLocal, WorkRequestHistoryRemote>
    {
        public WorkRequestHistoryRemote(WorkRequestHistoryLocal localWork) : base("歷史資料查詢", localWork) //歷史資料查詢
        {
            State = WorkState.NotStart;
        }

        /// <summary>
        /// candlesticks must not be null, because its Length is read for the log before the local
        /// work is answered.
        /// </summary>
        public void Response(Candlestick[] candlesticks)
        {
            WriteLog(LogCenter.LogState.Information, string.Format("回應 {0} 的歷史查詢, 筆數:{1}, 查詢資訊:[{2}]", LocalWork.Mine.UKey, candlesticks.Length, LocalWork.ToString()));
            LocalWork.AsyncResponse(candlesticks);
            State = WorkState.Remove;
            Runner.Raise();
        }

        public void ResponseWarning(string ErrorMessage)
        {
            WriteLog(LogCenter.LogState.Warning, string.Format("回應 {0} 的歷史查詢失敗, 原因:{1}, 查詢資訊:[{2}]", LocalWork.Mine.UKey, ErrorMessage, LocalWork.ToString()));
            // The local side gets null, not an empty array, so it can tell failure from an empty
            // result.
            LocalWork.AsyncResponse(null);
            State = WorkState.Remove;
            Runner.Raise();
        }

        public void ResponseError(string ErrorMessage)
        {
            WriteLog(LogCenter.LogState.Error, string.Format("回應 {0} 的歷史查詢失敗, 原因:{1}, 查詢資訊:[{2}]", LocalWork.Mine.UKey, ErrorMessage, LocalWork.ToString()));
            // This is the same as ResponseWarning except that the log level is Error.
            LocalWork.AsyncResponse(null);
            State = WorkState.Remove;
            Runner.Raise();
        }

        public override string ToString()
        {
            //處理本地端要求的歷史資料查詢
            return string.Format("處理本地端要求的歷史資料查詢, 參數: 交易所={0}, 商品={1}, 類別={2}, 時間(UTC)={3}-{4}", LocalWork.Exchange, LocalWork.Symbol, LocalWork.BarType, LocalWork.StartTime, LocalWork.EndTime);
        }
    }
}
