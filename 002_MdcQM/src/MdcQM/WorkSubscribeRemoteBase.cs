/*
 * Base for remote live-quote subscription work, running in Daemon mode. The constructor links the
 * local work and this item both ways and starts in NotStart. Response forwards each quotation to
 * the local work unless that work is already Remove. Unsubscribe requests teardown by setting a
 * flag, switching to Resume and raising the runner, and subclasses act on that in HaWorking.
 */
using System.Collections.Generic;
using MdcCSApi;

namespace MdcQM
{
    public abstract class WorkSubscribeRemoteBase : WorkItemBase
    {
        /// <summary>
        /// This is only set true by Unsubscribe. Subclasses read it while in Resume to decide
        /// whether to unsubscribe.
        /// </summary>
        protected bool DoUnsubscribe;

        public WorkSubscribeRemoteBase(WorkSubscribeLocalBase localWork) : base(WorkMode.Daemon, "即時行情") //即時行情
        {
            State = WorkState.NotStart;
            LocalWork = localWork;
            // This back link lets the local work reach this remote item.
            LocalWork.RemoteWork = this;
            DoUnsubscribe = false;
        }

        public WorkSubscribeLocalBase LocalWork { get; private set; }

        public void Response(Mdcs_Quotation Quotation)
        {
            // Quotes that arrive after the local work has been marked Remove are dropped.
            if (LocalWork.State != WorkState.Remove)
            {
                LocalWork.AsyncProcess(Quotation);
            }
        }

        public void Unsubscribe()
        {
            // The flag is set before the state changes to Resume, so a HaWorking pass that sees
            // Resume also finds DoUnsubscribe true.
            DoUnsubscribe = true;
            State = WorkState.Resume;
            Runner.Raise();
        }

        public override string StateName
        {
            get
            {
                switch (State)
                {
                    case WorkState.NotStart:
                        return "處理訂閱"; //處理訂閱
                    case WorkState.Resume:
                        return "處理解訂閱";//處理解訂閱
                    case WorkState.Retry:
                        return "重試訂閱";//重試訂閱
                    case WorkState.Remove:
                        return "工作結束";//工作結束
                    case WorkState.Suspend:
                        return "接收行情";//接收行情
                    default:
                        // States not listed above show their enum name.
                        return State.ToString();
                }
            }
        }

        public override IProxy Partner
        {
            get
            {
                if (LocalWork == null)
                {
                    return null;
                }
                return LocalWork.Mine;
            }
        }

        public override string ToString()
        {
            //處理本地端訂閱的商品行情
            return string.Format("處理本地端訂閱的 {0}:{1} 商品L{2}行情", LocalWork.Exchange, LocalWork.Symbol, LocalWork.Level);
        }
    }
}
