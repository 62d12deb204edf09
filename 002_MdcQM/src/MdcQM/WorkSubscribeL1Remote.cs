namespace MdcQM {
    /// <summary>
    /// L1 遠端伺服器的訂閱或退訂工作單位基類型態
    /// </summary>
    public abstract class WorkSubscribeL1Remote : WorkSubscribeRemoteBase {
        /// <summary>
        /// L1 遠端伺服器的訂閱或退訂工作單位基類型態
        /// </summary>
        /// <param name="localWork">對應本地端的工作單位</param>
        public WorkSubscribeL1Remote(WorkSubscribeL1Local localWork)
            : base(localWork) {
        }
    }
}
