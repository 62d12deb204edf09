/*
 * Holds the common state of every work item: a WorkState, a mode, a name and a Runner. Subclasses
 * supply HaWorking, logging and their own and partner proxies. NeedWork is true only in NotStart,
 * Resume and Retry; Suspend and Remove both report false. StateName turns the state into a display
 * label, and subclasses override it with wording for their own kind of work.
 */
using MdcCSApi;

namespace MdcQM
{
    public abstract class WorkItemBase
    {
        public WorkMode Mode { get; private set; }
        /// <summary>
        /// A public field written both by HaWorking and by the asynchronous callbacks in
        /// subclasses.
        /// </summary>
        public WorkState State;
        public string WorkName { get; private set; }
        public BackgroundWork Runner;
        public abstract void WriteLog(LogCenter.LogState logState, string logString);
        public abstract void HaWorking();
        public abstract IProxy Mine { get; }
        public abstract IProxy Partner { get; }


        public bool NeedWork
        {
            get
            {
                switch (State)
                {
                    case WorkState.NotStart:
                    case WorkState.Resume:
                    case WorkState.Retry:
                        return true;
                    default:
                        return false;
                }
            }
        }

        protected WorkItemBase(WorkMode mode, string workName)
        {
            // Each new item starts in NotStart, so NeedWork is true from construction.
            State = WorkState.NotStart;
            Mode = mode;
            WorkName = workName;
        }
        public virtual string StateName
        {
            get
            {
                switch (State)
                {
                    case WorkState.NotStart: return "工作開始";
                    case WorkState.Resume: return "工作中";
                    case WorkState.Retry: return "需要重試";
                    case WorkState.Remove: return "工作結束";
                    case WorkState.Suspend: return "等待資料";
                    // Any state without a label shows its enum name.
                    default: return State.ToString();
                }
            }
        }
    }
}
