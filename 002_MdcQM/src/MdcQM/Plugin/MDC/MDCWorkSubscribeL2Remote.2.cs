using System.Collections.Generic;
using MdcCSApi;

namespace MdcQM.Plugin.MDC
{
    /// <summary>
    /// MDC 商品訂閱 Level 2 的對應類別
    /// </summary>
    public class MDCWorkSubscribeL2Remote : MDCWorkSubscribeRemoteBase
    {
        public MDCWorkSubscribeL2Remote(MDCProxy proxy, WorkSubscribeL2Local local)
            :base(proxy, local)
        {
            LocalWork = local;
        }

        public new WorkSubscribeL2Local LocalWork { get; private set; }

        public override void Execute()
        {
            if (Proxy != null)
            {
                if (!Proxy.SubscribeQuoteL2(this))
                {
                    State = WorkState.Remove;
                    Proxy = null;
                }
                // The flag is set even when subscribing fails, but Proxy is null by then, so
                // Release will not unsubscribe.
                subscribeL2 = true;
            }
        }

        public override void Remove()
        {
            Release();
            State = WorkState.Remove;
            // Removing the remote side puts the local work back into Retry, so it can subscribe
            // again later.
            LocalWork.State = WorkState.Retry;
        }

        public override void Release()
        {
            if (Proxy != null)
            {
                // 逐筆資料需要去 MDC 取消訂閱
                if (subscribeL2)
                {
                    Proxy.UnSubscribeQuoteL2(LocalWork.UniqueKey);
                    subscribeL2 = false;
                }

                // Clears the Level 1 fields filled by Response, so no stale price is shown once
                // the subscription ends.
                MDCMappings(LocalWork.QuoteL1, null);

                // 清掉雙邊參考方便 gc
                LocalWork.RemoteWork = null;
                Proxy = null;
            }
        }

        // 收到來自 MDC 的回應資料 ...
        public void Response(Mdcs_Quotation quo)
        {
            if (State != WorkState.Remove)     // 代表一些狀況使然 (如手動中斷訂閱)
            {
                MDCMappings(LocalWork.QuoteL1, quo);

                string overName;
                bool over5;
                // The same quotation fills both the Level 1 fields and a trade item, which is then
                // passed on with the flags MDCMappings returns.
                DealItem deal = MDCMappings(quo, out overName, out over5);

                LocalWork.ResponseDeal(overName, over5, deal);
            }
        }
    }
}
