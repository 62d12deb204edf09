using System.Collections.Generic;
using MdcCSApi;

namespace MdcQM.Plugin.MDC
{
    /// <summary>
    /// Tick 資訊提供者 - MDC 遠端提供者類別
    /// </summary>
    public class MDCWorkRequestTickHistoryRemote : WorkRemoteBase
    {
        private MDCProxy Proxy;

        public MDCWorkRequestTickHistoryRemote(MDCProxy proxy, WorkRequestTickHistoryLocal local)
        {
            Proxy = proxy;
            LocalWork = local;
            RemoteWork = this;

            local.RemoteWork = this;
        }

        public new WorkRequestTickHistoryLocal LocalWork { get; private set; }

        public override void Execute()
        {
            if (Proxy != null)
            {
                Proxy.RequestTickHistoryWork(this);
            }
        }

        public override void Remove()
        {
            // RequestId is not set in the code shown; only when it is non-zero is the local work
            // told about the stop and both references cleared.
            if (RequestId != 0)
            {
                LocalWork.ResponseError(string.Format("因應停止工作強制結束"));

                // 清掉雙邊參考方便 gc
                Proxy = null;
                LocalWork.RemoteWork = null;
            }

            State = WorkState.Remove;
        }

        public override void Heartbeat()
        {
            // 發現本地端已中斷，需要處理
            if (LocalWork == null)
            {
                Remove();
                return;
            }

            switch (LocalWork.State)
            {
                case WorkState.Remove:
                    Remove();
                    break;
            }
        }

        /// <summary>
        /// An answer for a work already removed is dropped, so the local work never gets data after
        /// it was cancelled.
        /// </summary>
        public void Response(Tick[] data)
        {
            if (State == WorkState.Remove)       // 代表已經被刪除了
                return;

            State = WorkState.Done;
            LocalWork.Response(data);
            LocalWork.State = WorkState.Remove; // UI 處理完了就完全移除了
        }

        public void ResponseError(string errorString)
        {
            ErrorString = errorString;

            if (State == WorkState.Remove)       // 代表已經被刪除了
                return;

            // Each error uses one retry and puts the work back into GoSend; once retries run out,
            // the total number of attempts is written to Retry.
            if (LocalWork.Retry > 0)              // 還能重試
            {
                Retry++;
                LocalWork.Retry--;
                State = WorkState.GoSend;

                LocalWork.ResponseError(errorString);
                LocalWork.State = WorkState.Retry; // UI 處理完了就回復成最初的狀態
            }
            else                 // 不能再重試了
            {
                Retry = LocalWork.Retry + 1;
                State = WorkState.Failed;

                LocalWork.ResponseError(errorString);
                LocalWork.State = WorkState.Remove; // UI 處理完了就完全移除了
            }
        }
    }
}
