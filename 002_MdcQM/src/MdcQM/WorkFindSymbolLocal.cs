/*
 * Base for a disposable symbol-lookup request. A subclass sets Exchange, Symbol and Category.
 * AsyncResponse stores the results, sets Resume and raises Runner, so that the subclass's next
 * HaWorking pass can deliver them.
 */
using MdcCSApi;

namespace MdcQM
{
    public abstract class WorkFindSymbolLocal : WorkRequestLocalBase<WorkFindSymbolLocal, WorkFindSymbolRemote>
    {
        /// <summary>
        /// Stays null until AsyncResponse runs, and it may also be set to null by that call.
        /// </summary>
        protected Commodity[] ResponseCommoditys;

        public WorkFindSymbolLocal()
            : base("商品查詢")
        {
            Exchange = string.Empty;
            Symbol = string.Empty;
        }

        public string Exchange { get; protected set; }
        public string Symbol { get; protected set; }
        public CommodityCategory Category { get; protected set; }
        
        /// <summary>
        /// Runner must already be assigned; a null Runner throws NullReferenceException after the
        /// state has already changed.
        /// </summary>
        public void AsyncResponse(Commodity[] commoditys)
        {
            ResponseCommoditys = commoditys;
            State = WorkState.Resume;
            Runner.Raise();
        }
        public override string ToString()
        {
            return string.Format("查詢商品資訊, 參數: 交易所={0}, 商品={1}, 類別={2}", Exchange, Symbol, Category);
        }
    }
}
