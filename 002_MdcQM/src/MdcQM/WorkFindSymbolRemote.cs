/*
 * Base for remote commodity-lookup work: it names the work, starts it in NotStart and offers
 * Response to finish it.
 */
namespace MdcQM
{
    public abstract class WorkFindSymbolRemote : WorkRequestRemoteBase<WorkFindSymbolLocal, WorkFindSymbolRemote>
    {
        public WorkFindSymbolRemote(WorkFindSymbolLocal localWork) : base("商品查詢", localWork) //商品查詢
        {
            State = WorkState.NotStart;
        }

        /// <summary>
        /// Hands the commodities to the local work, marks this item Remove, then raises the runner.
        /// </summary>
        public void Response(Commodity[] commoditys)
        {
            LocalWork.AsyncResponse(commoditys);
            State = WorkState.Remove;
            Runner.Raise();
        }

        public override IProxy Partner
        {
            get
            {
                // Partner is null when there is no local work, instead of failing.
                if (LocalWork == null)
                {
                    return null;
                }
                return LocalWork.Mine;
            }
        }

        public override string ToString()
        {
            //處理本地端要求的商品查詢
            return string.Format("處理本地端要求的商品查詢, 參數: 交易所={0}, 商品={1}, 類別={2}", LocalWork.Exchange, LocalWork.Symbol, LocalWork.Category);
        }
    }
}
