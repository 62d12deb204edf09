using MdcCSApi;

namespace MdcQM
{
    /// <summary>
    /// 描述向遠端訂閱 L2 行情的工作.
    /// </summary>
    public abstract class WorkSubscribeL2Local : WorkSubscribeLocalBase
    {
        /// <summary>
        /// 使用預設的建構式產生一個新的 WorkSubscribeL2 類別實體.
        /// </summary>
        public WorkSubscribeL2Local() : base(2)
        {
        }
    }
}
