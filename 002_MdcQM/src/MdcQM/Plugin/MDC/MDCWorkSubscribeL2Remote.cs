/*
 * Drives a Level 2 quote subscription through the MDC proxy, following the same cycle as the L1
 * item. In NotStart or Retry it calls SubscribeQuoteL2 and moves to Suspend on success. In Resume,
 * once Unsubscribe has set the flag, it calls UnSubscribeQuoteL2 with the local UniqueKey and
 * moves to Remove on success. A false result from either call leaves the state as it is, so the
 * step repeats.
 */
using MdcCSApi;

namespace MdcQM.Plugin.MDC
{
    public class MDCWorkSubscribeL2Remote : WorkSubscribeL2Remote
    {
        private MDCProxy Proxy_;

        public MDCWorkSubscribeL2Remote(MDCProxy proxy, WorkSubscribeL2Local localWork) : base(localWork)
        {
            Proxy_ = proxy;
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
            switch (State)
            {
                // NotStart is the state the base constructor leaves, because this constructor sets
                // none.
                case WorkState.NotStart:
                case WorkState.Retry:
                    if (Proxy_.SubscribeQuoteL2(this))
                    {
                        State = WorkState.Suspend;
                        WriteLog(LogCenter.LogState.Information, string.Format("同意{0}的L2訂閱, 商品 {1}:{2}", LocalWork.Mine.UKey, LocalWork.Exchange, LocalWork.Symbol));
                    }
                    break;
                case WorkState.Resume:
                    if (DoUnsubscribe)
                    {
                        // The subscription is identified by the local work's UniqueKey, not by
                        // exchange and symbol.
                        if (Proxy_.UnSubscribeQuoteL2(LocalWork.UniqueKey))
                        {
                            State = WorkState.Remove;
                            WriteLog(LogCenter.LogState.Information, string.Format("同意{0}的L2解訂閱, 商品 {1}:{2}", LocalWork.Mine.UKey, LocalWork.Exchange, LocalWork.Symbol));
                        }
                    }
                    break;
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
