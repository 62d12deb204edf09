/*
 * Pairs a local work item with a remote item of type TR. Partner returns that remote item's own
 * proxy, or null while RemoteWork is unset.
 */
using MdcCSApi;

namespace MdcQM
{
    public abstract class WorkLocalItemBase<TL, TR> : WorkItemBase
        where TL : WorkLocalItemBase<TL, TR>
        where TR : WorkRemoteItemBase<TL, TR>
    {
        public WorkLocalItemBase(WorkMode workMode, string workName)
            : base(workMode, workName)
        {
            ;
        }

        public TR RemoteWork;
        public override IProxy Partner
        {
            get
            {
                if (RemoteWork == null)
                    return null;
                return RemoteWork.Mine;
            }
        }
    }
}
