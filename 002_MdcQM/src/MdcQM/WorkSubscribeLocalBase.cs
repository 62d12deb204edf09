/*
 * A daemon work item for one exchange, symbol and level subscription that several consumer items
 * share. Consumer items (SubItemBase) are kept in Items by UniqueKey. ItemAdd registers one and
 * replays the latest quote to it. ItemDel removes one and asks RemoteWork to unsubscribe once none
 * are left. AsyncProcess filters incoming quotes through QuotCanProcess, queues accepted ones and
 * remembers the newest, then sets Resume and raises Runner. Items is guarded by locking Items, and
 * Quots and LastQuot by locking Quots.
 */
using System.Collections.Generic;
using MdcCSApi;

namespace MdcQM
{
    public abstract class WorkSubscribeLocalBase : WorkItemBase
    {
        public WorkSubscribeLocalBase(int level)
            : base(WorkMode.Daemon, "訂閱行情")
        {
            LastQuot = null;
            Quots = new Queue<Mdcs_Quotation>();
            Exchange = string.Empty;
            Symbol = string.Empty;
            Level = level;
            RemoteWork = null;
        }

        public string Exchange { get; protected set; }
        public string Symbol { get; protected set; }
        public int Level { get; protected set; }
        public CommodityCategory Category { get; protected set; }

        /// <summary>
        /// 重疊處理合併的訂閱用
        /// </summary>
        public static string MakeSymbolKey(string exchange, string symbol, int level)
        {
            // For exchange "EX", symbol "ABC" and level 1 the key is "EX:ABC:1". Work items with
            // equal keys can be merged into one subscription.
            return string.Format("{0}:{1}:{2}", exchange, symbol, level);
        }
        /// <summary>
        /// Computed on every read, so it follows any later change to Exchange, Symbol or Level.
        /// </summary>
        public string SymbolKey { get { return MakeSymbolKey(Exchange, Symbol, Level); } }
        public abstract string UniqueKey { get; }
        protected abstract bool QuotCanProcess(Mdcs_Quotation Quotation);

        public override string StateName
        {
            get
            {
                switch (State)
                {
                    case WorkState.NotStart: return "工作開始";
                    case WorkState.Resume: return "處理行情";
                    case WorkState.Retry: return "重試訂閱";
                    case WorkState.Remove: return "工作結束";
                    case WorkState.Suspend: return "等待行情";
                    default: return State.ToString();
                }
            }
        }

        public override IProxy Partner
        {
            get
            {
                if (RemoteWork == null)
                    return null;
                return RemoteWork.Mine;
            }
        }

        /// <summary>
        /// Null until assigned; Partner and ItemDel both check for null before using it.
        /// </summary>
        public WorkSubscribeRemoteBase RemoteWork;
        public override string ToString()
        {
            return string.Format("處理遠端送來 {0}:{1} 商品L{2}行情", Exchange, Symbol, Level);
        }

        #region Pool
        public abstract class SubItemBase
        {
            public WorkSubscribeLocalBase Parent { get; private set; }
            public abstract string UniqueKey { get; }
            public abstract void Process(Mdcs_Quotation quot);
            /// <summary>
            /// Starts false for each new item.
            /// </summary>
            protected bool SnapSended;
            public SubItemBase(WorkSubscribeLocalBase parent)
            {
                Parent = parent;
                SnapSended = false;
            }
        }
        protected Dictionary<string, SubItemBase> Items = new Dictionary<string, SubItemBase>();
        public int ItemCount { get { return Items.Count; } }

        /// <summary>
        /// Null until the first quote passes QuotCanProcess; while it is null, ItemAdd replays
        /// nothing.
        /// </summary>
        protected Mdcs_Quotation LastQuot;
        protected Queue<Mdcs_Quotation> Quots;

        public int ItemAdd(SubItemBase item)
        {
            lock (Items)
            {
                try
                {
                    lock (Items)
                    {
                        // Dictionary.Add throws on a duplicate UniqueKey; the catch logs it and
                        // the count is returned unchanged.
                        Items.Add(item.UniqueKey, item);
                    }
                    WriteLog(LogCenter.LogState.Information,
                        string.Format("合併L{0}訂閱, 商品 {1}, 合計{2}個任務參考",
                            Level, SymbolKey, Items.Count));

                    // A newly joined item first gets the latest quote, so it need not wait for the
                    // next update; it has joined already, even if this throws.
                    if (LastQuot != null)
                    {
                        item.Process(LastQuot);
                    }
                }
                catch (System.Exception ex)
                {
                    WriteLog(LogCenter.LogState.Error,
                        string.Format("合併L{0}訂閱失敗, 商品 {1}, 原因:{2}", Level, SymbolKey, ex.Message));
                }
                // The count after the add: with two items present and a new key, it returns 3.
                return Items.Count;
            }
        }

        public int ItemDel(SubItemBase item)
        {
            return ItemDel(item.UniqueKey);
        }

        public int ItemDel(string uniqueKey)
        {
            lock (Items)
            {
                try
                {
                    int itemCount;
                    lock (Items)
                    {
                        // Removing a key that is not present changes nothing. If the dictionary is
                        // already empty, the unsubscribe request below is still issued again.
                        Items.Remove(uniqueKey);
                        itemCount = Items.Count;
                    }
                    // Zero means the last consumer has left, which is the only case that asks the
                    // remote side to unsubscribe.
                    if (itemCount == 0)
                    {
                        if (RemoteWork != null)
                        {
                            WriteLog(LogCenter.LogState.Information, 
                                string.Format("請求遠端L{0}解訂閱, 商品 {1}", Level, SymbolKey));
                            // Only the remote work is asked to stop; RemoteWork stays assigned and
                            // this item's State is not changed here.
                            RemoteWork.Unsubscribe();
                        }
                    }
                    else
                    {
                        WriteLog(LogCenter.LogState.Information,
                            string.Format("脫離L{0}訂閱, 商品 {1}, 合計還有{2}個任務參考",
                                Level, SymbolKey, itemCount));
                    }
                }
                catch { }
                // A result of 0 tells the caller that no consumer remains.
                return Items.Count;
            }
        }

        public void AsyncProcess(Mdcs_Quotation Quotation)
        {
            // A rejected quote is dropped entirely; it is neither queued nor kept as LastQuot.
            if (QuotCanProcess(Quotation))
            {
                lock (Quots)
                {
                    // The queue and LastQuot are updated under the same lock, so the newest queued
                    // quote is also the one replayed to new joiners.
                    Quots.Enqueue(Quotation);
                    LastQuot = Quotation;
                }
                // Runner must be assigned before the first quote arrives, or Raise throws after
                // the quote is already queued.
                State = WorkState.Resume;
                Runner.Raise();
            }
        }
        #endregion
    }
}
