/*
 * Work item paired with a local work item; the generic constraints tie each local type to its
 * matching remote type.
 */
namespace MdcQM
{
    public abstract class WorkRemoteItemBase<TL, TR> : WorkItemBase
        where TL : WorkLocalItemBase<TL, TR>
        where TR : WorkRemoteItemBase<TL, TR>
    {
        public WorkRemoteItemBase(WorkMode workMode, string workName, TL localWork)
            : base(workMode, workName)
        {
            LocalWork = localWork;
        }
        public TL LocalWork { get; private set; }

        /// <summary>
        /// 遠端的合作夥伴, 通常是Client
        /// </summary>
        public override IProxy Partner
        {
            get
            {
                // With no local work there is no partner, so null is returned instead of throwing.
                if (LocalWork == null)
                {
                    return null;
                }
                return LocalWork.Mine;
            }
        }
    }
}
