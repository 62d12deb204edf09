namespace MdcQM.Plugin.MDC
{
    /// <summary>
    /// MDC 商品搜尋對應類別
    /// </summary>
    public class MDCWorkFindSymbolRemote : WorkRemoteBase
    {
        private MDCProxy Proxy;
        public MDCWorkFindSymbolRemote(MDCProxy proxy, WorkFindSymbolLocal local)
        {
            Proxy = proxy;
            LocalWork = local;
            RemoteWork = this;

            local.RemoteWork = this;
            // The local work is set to Remove when it is queued, which keeps it from being
            // dispatched again while the search is pending.
            local.State = WorkState.Remove;
        }

        public new WorkFindSymbolLocal LocalWork { get; private set; }

        public override void Execute()
        {
            if (Proxy != null)
            {
                Commodity[] ptc = Proxy.Financial.FindSymbol(LocalWork.Exchange, LocalWork.Symbol, LocalWork.Category);

                // A null result from an empty cache is turned into an empty array, so callers can
                // tell "no data" apart from the null that Remove sends.
                LocalWork.Result(ptc == null ? new Commodity[] { } : ptc);
                LocalWork.RemoteWork = null;
                LocalWork.State = WorkState.Remove;
            }
        }

        public override void Remove()
        {
            if (Proxy != null)
            {
                // 資料結果回覆變成失敗
                LocalWork.Result(null);

                // 清掉雙邊參考方便 gc
                LocalWork.RemoteWork = null;
            }
            State = WorkState.Remove;
        }
    }
}
