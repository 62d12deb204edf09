/*
 * An L2 subscription remote base that only narrows the constructor argument to
 * WorkSubscribeL2Local.
 */
namespace MdcQM
{
    public abstract class WorkSubscribeL2Remote : WorkSubscribeRemoteBase
    {
        public WorkSubscribeL2Remote(WorkSubscribeL2Local localWork) : base(localWork)
        {
        }
    }
}
