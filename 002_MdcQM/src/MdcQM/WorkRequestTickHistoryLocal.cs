/*
 * Tick-history counterpart of the bar request, with a tick count in place of a bar type.
 * AsyncResponse stores the ticks, sets Resume and raises the runner.
 */
using System;

namespace MdcQM
{
    public abstract class WorkRequestTickHistoryLocal : WorkRequestLocalBase<WorkRequestTickHistoryLocal, WorkRequestTickHistoryRemote>
    {
        protected Tick[] Ticks;

        public WorkRequestTickHistoryLocal()
            : base("歷史Tick資料查詢")
        {
            Exchange = String.Empty;
            Symbol = String.Empty;
        }
        public string Exchange { get; protected set; }
        public string Symbol { get; protected set; }
        public DateTime StartTime { get; protected set; }
        public DateTime EndTime { get; protected set; }
        public int TickCount { get; protected set; }

        public void AsyncResponse(Tick[] ticks)
        {
            // The array reference is kept as is, not copied, and the item reads it on its Resume
            // pass.
            this.Ticks = ticks;
            State = WorkState.Resume;
            Runner.Raise();
        }

        public override string ToString()
        {
            return String.Format("查詢歷史資料, 參數: 交易所={0}, 商品={1}, 時間(UTC)={2}-{3}, 筆數={4}",
                this.Exchange, this.Symbol, this.StartTime, this.EndTime, this.TickCount);
        }
    }
}
