/*
 * Fixes request-style local items to WorkMode.Disposable.
 */
using MdcCSApi;

namespace MdcQM
{
    public abstract class WorkRequestLocalBase<TL, TR> : WorkLocalItemBase<TL, TR>
        where TL : WorkRequestLocalBase<TL, TR>
        where TR : WorkRequestRemoteBase<TL, TR>
    {
        public WorkRequestLocalBase(string workName)
            : base(WorkMode.Disposable, workName)
        {
            ;
        }

        /// <summary>
        /// Only the labels change: Resume reads as a reply awaiting handling and Suspend as
        /// awaiting a reply. NeedWork still treats the same three states as runnable.
        /// </summary>
        public override string StateName
        {
            get
            {
                switch (State)
                {
                    case WorkState.NotStart: return "工作開始";
                    case WorkState.Resume: return "回傳待處理";
                    case WorkState.Retry: return "重試查詢";
                    case WorkState.Remove: return "工作結束";
                    case WorkState.Suspend: return "待回應";
                    default: return State.ToString();
                }
            }
        }
    }
}
