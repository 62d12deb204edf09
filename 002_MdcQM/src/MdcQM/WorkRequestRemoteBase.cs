/*
 * Remote request items are always created in Disposable mode. StateName maps each request state to
 * a Chinese display label and falls back to the enum name for any other state.
 */
namespace MdcQM
{
    public abstract class WorkRequestRemoteBase<TL, TR> : WorkRemoteItemBase<TL, TR>
        where TL : WorkRequestLocalBase<TL, TR>
        where TR : WorkRequestRemoteBase<TL, TR>
    {
        public WorkRequestRemoteBase(string workName, TL localWork)
            : base(WorkMode.Disposable, workName, localWork)
        { }

        public override string StateName
        {
            get
            {
                // The labels follow the request cycle: start, waiting in Suspend, retry, handling
                // the reply in Resume, and finished in Remove.
                switch (State)
                {
                    case WorkState.NotStart:
                        return "工作開始";
                    case WorkState.Resume:
                        return "處理回傳";
                    case WorkState.Retry:
                        return "重試查詢";
                    case WorkState.Remove:
                        return "工作結束";
                    case WorkState.Suspend:
                        return "等待查詢";
                    default:
                        return State.ToString();
                }
            }
        }
    }
}
