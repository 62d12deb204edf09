using MdcCSApi;

namespace MdcQM.Plugin.MDC
{
    /// <summary>
    /// 訂閱工作的抽象類別, 協助子類別處理訂閱的基礎
    /// </summary>
    public abstract class MDCWorkSubscribeRemoteBase : WorkSubscribeRemoteBase
    {
        protected MDCProxy Proxy;

        /// <summary>
        /// Links the local and remote works both ways; Release breaks the link so both can be
        /// collected. The flag records which level to unsubscribe.
        /// </summary>
        public MDCWorkSubscribeRemoteBase(MDCProxy proxy, WorkSubscribeL1Local local)
        {
            Proxy = proxy;
            LocalWork = local;
            RemoteWork = this;

            local.RemoteWork = this;
            subscribeL1 = true;
        }

        public MDCWorkSubscribeRemoteBase(MDCProxy proxy, WorkSubscribeL2Local local)
        {
            Proxy = proxy;
            LocalWork = local;
            RemoteWork = this;

            local.RemoteWork = this;
            subscribeL2 = true;
        }
    }
}
