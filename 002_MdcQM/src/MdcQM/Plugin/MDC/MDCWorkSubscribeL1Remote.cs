/*
 * Drives a Level 1 quote subscription through the MDC proxy. The item keeps the base's NotStart
 * state, and HaWorking subscribes in NotStart or Retry. A successful subscribe moves it to
 * Suspend, where it waits while quotes flow. After Unsubscribe puts the item in Resume with the
 * flag set, HaWorking unsubscribes by the local work's UniqueKey and, on success, moves it to
 * Remove.
 */
using MdcCSApi;

namespace MdcQM.Plugin.MDC
{
    public class MDCWorkSubscribeL1Remote : WorkSubscribeRemoteBase
    {
        private MDCProxy Proxy_;

        public MDCWorkSubscribeL1Remote(MDCProxy proxy, WorkSubscribeL1Local localWork) : base(localWork)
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
                case WorkState.NotStart:
                case WorkState.Retry:
                    // If the subscribe call returns false, the state is left unchanged, so the
                    // next HaWorking pass tries again.
                    if (Proxy_.SubscribeQuoteL1(this))
                    {
                        State = WorkState.Suspend;
                        WriteLog(LogCenter.LogState.Information, string.Format("同意{0}的L1訂閱, 商品 {1}:{2}", LocalWork.Mine.UKey, LocalWork.Exchange, LocalWork.Symbol));
                    }
                    break;
                case WorkState.Resume:
                    if (DoUnsubscribe)
                    {
                        // A false result keeps the item in Resume, so unsubscribing is attempted
                        // again on a later pass.
                        if (Proxy_.UnSubscribeQuoteL1(LocalWork.UniqueKey))
                        {
                            State = WorkState.Remove;
                            WriteLog(LogCenter.LogState.Information, string.Format("同意{0}的L1解訂閱, 商品 {1}:{2}", LocalWork.Mine.UKey, LocalWork.Exchange, LocalWork.Symbol));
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
