/*
 * Abstract TCP server that accepts clients, wraps each one in an IBSession with a rising id, and
 * tracks the sessions in m_Sessions. Start opens the listener, starts a background thread that
 * keeps calling onBackgroundWork, and arms an asynchronous accept. Each completed accept joins a
 * session and re-arms the accept. Subclasses override the on* hooks, and the default request
 * handlers send minimal replies. Stop aborts the background thread, closes the listener, swaps out
 * the session table and stops each session. Static helpers convert times to and from seconds and
 * text.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using System.Threading;

namespace IBProxyServer
{
  public abstract class IBServer
  {
    /// <summary>
    /// Keyed by session id and guarded by locking the dictionary itself. Stop replaces it with a
    /// fresh one.
    /// </summary>
    protected Dictionary<int, IBSession> m_Sessions;
    /// <summary>
    /// Incremented under lock(this) before use, so the first session gets id 1.
    /// </summary>
    int sessionid_;

    protected IBServer()
    {
      m_Sessions = new Dictionary<int, IBSession>();
    }

    /// <summary>
    /// Order: take an id, register the session, call onSessionJoin, and only then call
    /// session.Start. The hook therefore sees the session before it starts.
    /// </summary>
    internal void sessionJoin(TcpClient client)
    {
      int sid = 0;
      lock (this)
      {
        sessionid_++;
        sid = sessionid_;
      }

      IBSession session = new IBSession(this, client, sid);

      lock (m_Sessions)
        m_Sessions.Add(sid, session);

      onSessionJoin(session);

      session.Start();
    }

    /// <summary>
    /// The entry is removed only if the stored entry is this same object. tmpSess ends up null when
    /// the id is missing (TryGetValue sets it to default) or belongs to another instance, so
    /// onSessionLeave fires only after a real removal, and outside the lock.
    /// </summary>
    internal void sessionLeave(IBSession session)
    {
      IBSession tmpSess;
      lock (m_Sessions)
        if (m_Sessions.TryGetValue(session.SessionId, out tmpSess))
          if (object.ReferenceEquals(tmpSess, session))
            m_Sessions.Remove(session.SessionId);
          else
            tmpSess = null;

      if (tmpSess != null)
        onSessionLeave(session);
    }

    protected internal virtual void onSessionJoin(IBSession Session) { }

    protected internal virtual void onSessionLeave(IBSession Session) { }

    protected internal virtual void onSessionValid(IBSession Session) { }

    Thread background_;
    /// <summary>
    /// Loops for as long as the thread lives. Stop ends it through Abort.
    /// </summary>
    void BackgroundWork()
    {
      while (background_.IsAlive)
        onBackgroundWork();
    }

    /// <summary>
    /// The default pause of 1000 ms keeps the loop from spinning.
    /// </summary>
    protected virtual void onBackgroundWork()
    {
      System.Threading.Thread.Sleep(1000);
    }

    /// <summary>
    /// The listener and background thread must exist before DoListen_ arms the first accept.
    /// </summary>
    public void Start(IPEndPoint listener)
    {
      this.listener_ = new TcpListener(listener);
      this.listener_.Server.NoDelay = true;
      this.listener_.Start();
      background_ = new System.Threading.Thread(BackgroundWork);
      background_.Start();

      DoListen_();
    }

    public void Stop()
    {
      // listener_ is null once stopped, so a second Stop does nothing.
      if (background_ == null || listener_ == null)
        return;

      background_.Abort();

      listener_.Stop();
      listener_ = null;

      // The sessions are copied out under the lock and stopped after it is released.
      IBSession[] all = null;
      lock (m_Sessions)
      {
        if (m_Sessions.Count > 0)
        {
          all = new IBSession[m_Sessions.Count];
          m_Sessions.Values.CopyTo(all, 0);
        }

        m_Sessions = new Dictionary<int, IBSession>();
      }

      if (all != null)
        foreach (var s in all)
          s.Stop();
    }

    internal TcpListener listener_;

    internal void DoListen_()
    {
      listener_.BeginAcceptTcpClient(TcpListenerCallback, this);
    }

    /// <summary>
    /// Completion callback for BeginAcceptTcpClient. Once Stop sets listener_ to null, the callback
    /// does not re-arm, so the accept chain ends.
    /// </summary>
    static void TcpListenerCallback(IAsyncResult ar)
    {
      try
      {
        if (ar.IsCompleted)
        {
          IBServer me = (IBServer)ar.AsyncState;
          if (me.listener_ != null)
          {
            try
            {
              TcpClient client = me.listener_.EndAcceptTcpClient(ar);
              if (client.Connected) { me.sessionJoin(client); }
            }
            finally
            {
              // A client that fails to join must not stop the accepting of the next ones.
              me.DoListen_();
            }
          }
        }
      }
      catch { } // 正常情況會物件被清空、或是自已Dispose掉了
    }

    /// <summary>
    /// The epoch for the conversions below. DateTimeToLong truncates toward zero, so 90.9 seconds
    /// past the epoch gives 90, while DateTimeToDouble keeps 90.9.
    /// </summary>
    static DateTime current_utc_base = new DateTime(1970, 1, 1);
    /// <summary>
    /// 取得你需要的日期與時間長整數格式
    /// </summary>
    /// <param name="dt">所屬日期時間</param>
    public static long DateTimeToLong(DateTime dt)
    { return (long)(dt - current_utc_base).TotalSeconds; }

    /// <summary>
    /// 取得你需要的日期與時間浮點數格式
    /// </summary>
    /// <param name="dt">所屬日期時間</param>
    public static double DateTimeToDouble(DateTime dt)
    { return (dt - current_utc_base).TotalSeconds; }

    /// <summary>
    /// 將字串內容轉成日期
    /// </summary>
    /// <returns>轉換失敗為 DateTime.MinValue，成功則傳回轉成的UTC時間</returns>
    public static DateTime ToDateTime(string dt)
    {
      // The first token is cut into 4-digit year, 2-digit month and 2-digit day, then joined with
      // slashes and the time token for DateTime.Parse. A short token or an unparsable value is
      // caught and leaves MinValue.
      DateTime retDt = DateTime.MinValue;

      string[] dtParts = dt.Split(' ');
      bool isUtcTime = false;
      if (dtParts.Length >= 2) // yyyyMMdd HH:mm:ss UTC/TST
      {
        try
        {
          retDt = DateTime.Parse(
            string.Format(@"{0}/{1}/{2} {3}"
              , dtParts[0].Substring(0, 4)
              , dtParts[0].Substring(4, 2)
              , dtParts[0].Substring(6, 2)
              , dtParts[1]));
        }
        catch
        {
        }
        // The value is kept as parsed only when the third token is exactly "UTC". Otherwise it is
        // treated as local time and converted with ToUniversalTime.
        if (dtParts.Length >= 3)
          if (dtParts[2] == "UTC")
            isUtcTime = true;
      }
      // When parsing fails the result stays DateTime.MinValue.
      if (isUtcTime == false && retDt != DateTime.MinValue)
        retDt = retDt.ToUniversalTime();

      return retDt;
    }

    /// <summary>
    /// 將字串內容轉成時間間隔值
    /// </summary>
    /// <param name="ts">i.e. 60 S</param>
    /// <returns>錯誤為 TimeSpan.Zero 值，否則為解社後的 TimeSpan 值</returns>
    public static TimeSpan ToTimeSpan(string ts)
    {
      // Expects "number unit" with a single space. "60 S" gives 60 seconds, "2 W" gives 14 days,
      // and "5 min" gives 5 minutes. Units are case-sensitive.
      try
      {
        string[] tss = ts.Split(' ');
        if (tss.Length == 2)
        {
          int lenValue = int.Parse(tss[0]);
          switch (tss[1])
          {
            case "S":
              return new TimeSpan(0, 0, lenValue);
            case "D":
              return new TimeSpan(lenValue, 0, 0, 0);
            case "W":
              return new TimeSpan(lenValue * 7, 0, 0, 0);
            case "min":
              return new TimeSpan(0, lenValue, 0);
            default:
              break;
          }
        }
      }
      catch
      {
      }
      // An unknown unit, a wrong token count or a non-integer number all end here as
      // TimeSpan.Zero.
      return default(TimeSpan);
    }

    protected internal virtual void onErrorLog(string ErrorMessage) { }
    

    /// <summary>
    /// Sends SRMMarketDataType back only for sessions where IsV100 is true.
    /// </summary>
    protected internal virtual void onRequestMarketData(IBSession Session, CRMRequestMarketData Message)
    {
        if (Session.IsV100)
            Session.Send(new SRMMarketDataType(Message));
    }

    protected internal virtual void onCancelMarketData(IBSession Session, CRMCancelMarketData Message) { }

    protected internal virtual void onRequestMarketDepth(IBSession Session, CRMRequestMarketDepth Message) { }

    protected internal virtual void onCancelMarketDepth(IBSession Session, CRMCancelMarketDepth Message) { }

    protected internal virtual void onRequestContractData(IBSession Session, CRMRequestContractData Message)
    {
        Session.Send(new SRMContractDataEnd(Message));
    }

    protected internal virtual void onRequestHistoricalData(IBSession Session, CRMRequestHistoricalData Message)
    {
        Session.Send(new SRMHistoricalData(Message));
    }

    protected internal virtual void onRequestCurrentTime(IBSession Session, CRMRequestCurrentTime Message)
    {
        Session.Send(new SRMCurrentTime());
    }

    protected internal virtual void onRequestMarketDataType(IBSession Session, CRMRequestMarketDataType Message) { }

    /// <summary>
    /// Stores the client id, raises onSessionValid, then sends a fixed account string and next
    /// valid id 1, in that order.
    /// </summary>
    protected internal virtual void onStartApi(IBSession Session, CRMStartApi Message)
    {
      Session.ClientId = Message.ClientId;

      onSessionValid(Session);

      Session.Send(new SRMManagedAccounts("DU123456"));
      Session.Send(new SRMNextValidId(1));
    }

        protected internal virtual void onReqHistoricalTicks(IBSession Session, CRMReqHistoricalTicks Message) { }
    }
}
