using System;
using System.Collections.Generic;
using System.Text;
using MdcCSApi;

namespace MdcQM.Plugin.DDE {
  /// <summary>
  /// DDE 訂閱或退訂 L1 商品工作
  /// </summary>
  class DDEWorkSubscribeL1Local : WorkSubscribeL1Local {
    /// <summary>
    /// DDE 訂閱或退訂 L1 商品工作
    /// </summary>
    /// <param name="proxy">廠商代理程式</param>
    /// <param name="ddeTopic">DDE 通道名稱(格式: i_IDCODE_MY_HOST,其中HOST為使用者機碼)</param>
    /// <param name="exchange">DDE 的欄位索引</param>
    /// <param name="symbol">商品代碼</param>
    /// <param name="ddeItem">DDE 項目名稱</param>
    public DDEWorkSubscribeL1Local(DDEProxy proxy, string ddeTopic, string exchange, string symbol, string ddeItem) {
      Proxy = proxy;
      DDETopic = ddeTopic;
      DDEItem = ddeItem;
      // Built the same way as MakeUniqueKey. For example, topic "A" and item "B" give "A\tB". A
      // tab inside either part can make two different pairs give the same key.
      CacheKey = string.Format("{0}\t{1}", ddeTopic, ddeItem);
      //
      Exchange = exchange;
      // Category is always Stock, whatever exchange is passed in.
      Category = CommodityCategory.Stock;
      Symbol = symbol;
    }

    /// <summary>
    /// 以 DDE 通道名稱與項目名稱產生索引鍵
    /// </summary>
    /// <param name="topic">DDE 通道名稱</param>
    /// <param name="item">DDE 項目名稱</param>
    /// <returns>索引鍵</returns>
    public static string MakeUniqueKey(string topic, string item) {
      return string.Format("{0}\t{1}", topic, item);
    }

    /// <summary>
    /// 廠商代理程式
    /// </summary>
    public DDEProxy Proxy { get; private set; }
    /// <summary>
    /// DDE 通道名稱
    /// </summary>
    public string DDETopic { get; private set; }
    /// <summary>
    /// DDE 項目名稱
    /// </summary>
    public string DDEItem { get; private set; }
    /// <summary>
    /// 快取索引鍵
    /// </summary>
    public string CacheKey { get; private set; }

    /// <summary>
    /// 轉為字串
    /// </summary>
    /// <returns>字串</returns>
    public override string ToString() {
      return string.Format("處理 DDE 發來 {0} 的商品行情", SymbolKey);
    }
    /// <summary>
    /// 寫入紀錄
    /// </summary>
    /// <param name="logState">狀態</param>
    /// <param name="logString">內容</param>
    public override void WriteLog(LogCenter.LogState logState, string logString) {
      Proxy.WriteLog(logState, logString);
    }
    /// <summary>
    /// 行情送進來後，確認是否可以訂閱或退訂
    /// </summary>
    /// <param name="Quotation">行情</param>
    /// <returns>訂閱或退訂</returns>
    protected override bool QuotCanProcess(Mdcs_Quotation Quotation) {
      // The first quote always passes. Once LastQuot is set, a quote passes only if its Basic or
      // Deal update flag is nonzero.
      if (LastQuot == null) {
        return true;
      }
      return (Quotation.Basic._flag.Update != 0 || Quotation.Deal._flag.Update != 0);
    }
    /// <summary>
    /// 使用 <see cref="Proxy"/>.Profile.Key & ":" & <see cref="SymbolKey"/> 為索引鍵
    /// </summary>
    public override string UniqueKey {
      get {
        // Example: profile key "P1" and SymbolKey "S" give "P1:S". Two proxies with the same
        // profile key share keys.
        return string.Format("{0}:{1}", Proxy.Profile.Key, SymbolKey);
      }
    }
    /// <summary>
    /// 處理工作
    /// </summary>
    public override void HaWorking() {
      // NotStart and Retry send the subscription request, and Resume drains queued quotes. Every
      // other state does nothing.
      switch (State) {
        case WorkState.NotStart:
        case WorkState.Retry:
          Proxy.RaiseLastSend();
          IRemoteQuotationRequest middle = Proxy.Parent;
          WorkResult result = middle.SubscribeSymbolL1(this);
          switch (result) {
            // Next and RetryLater both set Retry, so the request is sent again on the next call.
            // Nothing here limits how many times that happens.
            case WorkResult.Next:
              State = WorkState.Retry;
              break;
            case WorkResult.Done:
            case WorkResult.Reject:
              State = WorkState.Remove;
              break;
            case WorkResult.RetryLater:
              State = WorkState.Retry;
              break;
            // The work stays suspended until its state becomes Resume.
            case WorkResult.AcceptAsyncWait:
              State = WorkState.Suspend;
              WriteLog(LogCenter.LogState.Information, string.Format("請求遠端L1訂閱, 商品 {0}:{1}", Exchange, Symbol));
              break;
          }
          break;
        case WorkState.Resume:
          bool NoMore = false;
          while (!NoMore) {
            Mdcs_Quotation Quot = null;
            // The lock is held for a single dequeue only, so code adding to Quots is not blocked
            // while sub-items process.
            lock (Quots) {  //避免鎖住
              if (Quots.Count > 0) {
                Quot = Quots.Dequeue();
              } else {
                NoMore = true;
              }
            }
            if (!NoMore) {
              WorkSubscribeLocalBase.SubItemBase[] SubItems = null;
              // Taking a snapshot lets Process run outside the lock, and items added or removed
              // meanwhile cannot break the enumeration.
              lock (Items) {
                if (Items.Count > 0) {
                  SubItems = new SubItemBase[Items.Count];
                  Items.Values.CopyTo(SubItems, 0);
                }
              }
              // With no sub-items, the dequeued quote is dropped and RaiseLastRecv is not called.
              if (SubItems != null) {
                foreach (var sub in SubItems) {
                  sub.Process(Quot);
                }
                Proxy.RaiseLastRecv();
              }
            }
          }
          // Quotes queued after the last empty check wait for the next Resume.
          State = WorkState.Suspend;
          break;
      }
    }
    /// <summary>
    /// 廠商代理程式
    /// </summary>
    public override IProxy Mine {
      get {
        return Proxy;
      }
    }
    /// <summary>
    /// 訂閱項目
    /// </summary>
    public class DDESubItem : WorkSubscribeLocalBase.SubItemBase {
      private string DDETopic_;
      private string DDEItem_;
      private DDEProxy.DdeMdcColumn Column_;
      /// <summary>
      /// L1 DDE 訂閱項目類型
      /// </summary>
      /// <param name="parent">L1 對應母體</param>
      /// <param name="ddeTopic">DDE 通道名稱</param>
      /// <param name="ddeItem">DDE 項目名稱</param>
      /// <param name="column">DDE Mdc 行情的欄位議</param>
      public DDESubItem(WorkSubscribeLocalBase parent, string ddeTopic, string ddeItem, DDEProxy.DdeMdcColumn column)
        : base(parent) {
        DDETopic_ = ddeTopic;
        DDEItem_ = ddeItem;
        Column_ = column;
      }

      /// <summary>
      /// 取得訂閱項目的索引鍵，此項目使用 <see cref="DDEWorkSubscribeL1Local.MakeUniqueKey"/> 取得
      /// </summary>
      public override string UniqueKey {
        get {
          return DDEWorkSubscribeL1Local.MakeUniqueKey(DDETopic_, DDEItem_);
        }
      }
      /// <summary>
      /// 轉發報價通知
      /// </summary>
      /// <param name="quot">報價</param>
      public override void Process(Mdcs_Quotation quot) {
        // Every exception is swallowed, including a failed column conversion or a Parent that is
        // not DDEWorkSubscribeL1Local. That way one failing item never stops the others.
        try {
          string quotString = DDEProxy.DDEApi.GetColumnString(quot, Column_);
          DDEWorkSubscribeL1Local daddy = Parent as DDEWorkSubscribeL1Local;
          // On .NET Framework, Encoding.Default is the system ANSI code page, so any text it
          // cannot represent becomes replacement characters.
          daddy.Proxy.QueueAdd(DDETopic_, DDEItem_, Encoding.Default.GetBytes(quotString));
        } catch {

        }
      }
    }
  }
}
