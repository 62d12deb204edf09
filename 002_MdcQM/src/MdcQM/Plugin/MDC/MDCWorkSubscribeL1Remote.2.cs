using System.Collections.Generic;
using MdcCSApi;

namespace MdcQM.Plugin.MDC
{
    /// <summary>
    /// MDC 商品訂閱 Level 1 的對應類別
    /// </summary>
    public class MDCWorkSubscribeL1Remote : MDCWorkSubscribeRemoteBase
    {
        public MDCWorkSubscribeL1Remote(MDCProxy proxy, WorkSubscribeL1Local local)
            : base(proxy, local)
        {
            LocalWork = local;
        }

        public new WorkSubscribeL1Local LocalWork { get; private set; }

        public override void Execute()
        {
            if (Proxy != null)
            {
                if (!Proxy.SubscribeQuoteL1(this))
                {
                    State = WorkState.Remove;
                    Proxy = null;
                }
                // The flag is set even when subscribing fails, but Proxy is null by then, so
                // Release will not unsubscribe.
                subscribeL1 = true;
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
                // 定型資料需要去 MDC 取消訂閱
                if (subscribeL1)
                {
                    // Proxy is cleared afterwards, so a second Release sends no further
                    // unsubscribe.
                    Proxy.UnSubscribeQuoteL1(LocalWork.UniqueKey);
                    subscribeL1 = false;
                }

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
                MDCMappings(LocalWork.Quote, quo);
            }
        }
    }
}
