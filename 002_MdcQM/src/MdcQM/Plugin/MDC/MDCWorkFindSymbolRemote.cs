/*
 * Runs a commodity lookup that a local work item asked for, using the MDC proxy's Financial
 * interface. The constructor moves the item from the base's NotStart to Retry, so the first
 * HaWorking pass queries at once. A non-null result goes to the local work through AsyncResponse,
 * and the item is then marked Remove. Logging goes through the proxy.
 */
namespace MdcQM.Plugin.MDC
{
    public class MDCWorkFindSymbolRemote : WorkFindSymbolRemote
    {
        private MDCProxy Proxy_;

        public MDCWorkFindSymbolRemote(MDCProxy proxy, WorkFindSymbolLocal localWork) : base(localWork)
        {
            State = WorkState.Retry;
            // The proxy must be stored before the next line's WriteLog, because WriteLog drops
            // messages while Proxy_ is null.
            Proxy_ = proxy;
            WriteLog(LogCenter.LogState.Information, string.Format("接受{0}的商品查詢, 參數 Exchange:{1} Symbol:{2} Category:{3}", LocalWork.Mine.UKey, LocalWork.Exchange, LocalWork.Symbol, LocalWork.Category));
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
                // Lookup of at most 5000 commodities; while the result is null the state stays
                // Retry, so the next pass tries again.
                Commodity[] commoditys = Proxy_.Financial.FindSymbol(LocalWork.Exchange, LocalWork.Symbol, LocalWork.Category, 5000);
                if (commoditys != null)
                {
                    WriteLog(LogCenter.LogState.Information, string.Format("回傳{0}商品查詢結果, 數量:{1}, 參數 Exchange:{2} Symbol:{3} Category:{4}", LocalWork.Mine.UKey, commoditys.Length, LocalWork.Exchange, LocalWork.Symbol, LocalWork.Category));
                    // The results go straight to the local work. The base Response, which would
                    // also raise the runner, is not used here.
                    LocalWork.AsyncResponse(commoditys);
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
