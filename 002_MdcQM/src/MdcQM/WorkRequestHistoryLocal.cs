/*
 * Bar-history request fields, filled in by subclasses. AsyncResponse stores the candlesticks,
 * moves the item to Resume and wakes the runner, so the reply is handled on the next pass.
 */
using System;

namespace MdcQM
{
    public abstract class WorkRequestHistoryLocal : WorkRequestLocalBase<WorkRequestHistoryLocal, WorkRequestHistoryRemote>
    {
        protected Candlestick[] Candlesticks;

        public WorkRequestHistoryLocal()
            : base("歷史資料查詢")
        {
            Exchange = String.Empty;
            Symbol = String.Empty;
        }
        public string Exchange { get; protected set; }
        public string Symbol { get; protected set; }
        public DateTime StartTime { get; protected set; }
        public DateTime EndTime { get; protected set; }
        public BarType BarType { get; protected set; }

        public void AsyncResponse(Candlestick[] candlesticks)
        {
            this.Candlesticks = candlesticks;
            State = WorkState.Resume;
            // Runner is assigned only in BackgroundWork.Add, so this relies on the item having
            // been added to a running worker.
            Runner.Raise();
        }

        public override string ToString()
        {
            return String.Format("查詢歷史資料, 參數: 交易所={0}, 商品={1}, 類別={2}, 時間(UTC)={3}-{4}",
                this.Exchange, this.Symbol, this.BarType, StartTime, EndTime);
        }
    }
}
