/*
 * History and tick-history requests go to the MDC server with a fresh request id, and the remote
 * work is stored in a map under that id before the request is sent. OnHistoryResponse hands every
 * response to both handlers, and each one acts only on ids found in its own map, removing the id
 * so it is answered once. Bar answers are converted to Candlestick arrays and tick answers to Tick
 * arrays in time order; conversion failures are skipped and logged as warnings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static MdcQM.LogCenter;

namespace MdcQM.Plugin.MDC
{
    public partial class MDCProxy : MdcCSApi.MdcSession, IProxy, IRemoteQuotationRequest
    {
        private uint HistoryRequestId;
        private Dictionary<uint, MDCWorkRequestHistoryRemote> HistoryMappings = new Dictionary<uint, MDCWorkRequestHistoryRemote>();
        private Dictionary<uint, MDCWorkRequestTickHistoryRemote> HistoryTickMappings = new Dictionary<uint, MDCWorkRequestTickHistoryRemote>();

        override protected void OnHistoryResponse(MdcCSApi.RequestArgument Argument, MdcCSApi.HistoryResponse Response)
        {
            RaiseLastRecv();

            doHistoryResponse(Argument, Response);
            doHistoryTickResponse(Argument, Response);
        }

        /// <summary>
        /// The counter goes up under lock(this) and the loop skips ids still waiting in
        /// HistoryMappings. For example, with the counter at MaxValue-1 the call returns MaxValue
        /// and resets the counter to 0, so the next call returns 1.
        /// </summary>
        public uint ReqNewRequestId()
        {
            uint id;
            while (true)
            {
                lock (this)
                {
                    id = ++HistoryRequestId;
                    if (HistoryRequestId >= UInt32.MaxValue)
                    {
                        HistoryRequestId = 0;
                    }
                }
                 
                lock (HistoryMappings)
                {
                    if (!HistoryMappings.ContainsKey(id))
                        break;
                }
            }
            return id;
        }

        public void RequestHistoryWork(MDCWorkRequestHistoryRemote remote)
        {
            uint id = ReqNewRequestId();
            // Registered before sending so that a response arriving at once still finds its work.
            lock (HistoryMappings)
            {
                HistoryMappings.Add(id, remote);
            }
            try
            {
                string exch = Financial.ExchMC2MDC(remote.LocalWork.Exchange);
                string code = remote.LocalWork.Symbol;
                MdcCSApi.DataType type = MdcCSApi.DataType.Candlestick;
                // Any bar type other than Tick and Minute keeps the Candlestick default.
                switch (remote.LocalWork.BarType)
                {
                    case BarType.Tick: type = MdcCSApi.DataType.Tick; break;
                    case BarType.Minute: type = MdcCSApi.DataType.Candlestick; break;
                }

                MdcCSApi.RequestArgument reqArg = new MdcCSApi.RequestArgument(
                    id,
                    exch,
                    code,
                    type,
                    MdcCSApi.DockMode.Auto,
                    false,
                    remote.LocalWork.StartTime,
                    remote.LocalWork.EndTime,
                    0,
                    MdcCSApi.Condition.NA,
                    MdcCSApi.TimeZone.Local,
                    MdcCSApi.Order.Asc,
                    0);
                HistoryRequest(reqArg);
                RaiseLastSend();
            }
            catch(Exception ex)
            {
                // On a send failure the id is released and the exception rethrown to the caller.
                lock (HistoryMappings)
                {
                    HistoryMappings.Remove(id);
                }
                throw;
            }
        }

        protected void doHistoryResponse(MdcCSApi.RequestArgument Argument, MdcCSApi.HistoryResponse Response)
        {
            RaiseLastRecv();
            
            MDCWorkRequestHistoryRemote remote = null;
            lock (HistoryMappings)
            {
                if (HistoryMappings.TryGetValue(Argument.RequestId, out remote))
                {
                    HistoryMappings.Remove(Argument.RequestId);
                }
            }

            if (remote != null)
            {
                if (Response.ErrorCode == 0)
                {
                    Candlestick cs = null;
                    List<Candlestick> bars = new List<Candlestick>();
                    if (Response.Datas.Count > 0)
                    {
                        bars.Capacity = Response.Datas.Count;
                        switch (Response.RespDataType)
                        {
                            case MdcCSApi.ResponseDataType.Tick:
                                for (int i = 0; i < Response.Datas.Count; i++)
                                {
                                    MdcCSApi.Mdcs_Tick tk = (MdcCSApi.Mdcs_Tick)Response.Datas[i];
                                    try
                                    {
                                        cs = new Candlestick();
                                        cs.Time = tk.DateTime;
                                        // A tick becomes a flat bar with open, high, low and close
                                        // all equal to its price.
                                        cs.Open = cs.High = cs.Low = cs.Close = tk.Price;
                                        cs.Volume = tk.Volume;
                                        bars.Add(cs);
                                    }
                                    catch { }
                                }
                                break;
                            case MdcCSApi.ResponseDataType.Candlestick:
                                for (int i = 0; i < Response.Datas.Count; i++)
                                {
                                    MdcCSApi.Mdcs_Candlestick cand = (MdcCSApi.Mdcs_Candlestick)Response.Datas[i];
                                    try
                                    {
                                        cs = new Candlestick();
                                        cs.Time = cand.DateTime;
                                        cs.Open = cand.OpenPrice;
                                        cs.High = cand.HighestPrice;
                                        cs.Low = cand.LowestPrice;
                                        cs.Close = cand.ClosePrice;
                                        cs.Volume = cand.TotalVolume;
                                        bars.Add(cs);
                                    }
                                    catch { }
                                }
                                break;
                        }
                        if(bars.Count < Response.Datas.Count)
                        {
                            WriteLog(LogState.Warning, string.Format("查詢資料異常,原始資料{0}筆,僅轉換{1}筆,請連絡歷史資料提供者", Response.Datas.Count, bars.Count));
                        }
                    }
                    // An empty answer with no error still gives the work an empty array.
                    remote.Response(bars.ToArray());
                }
                else
                {
                    // Errors are passed on as "(code)message".
                    remote.ResponseError(string.Format("({0}){1}", Response.ErrorCode, Response.ErrorMessage));
                }
            }
        }

        /// <summary>
        /// Uses the same request-id counter and send-and-release-on-failure pattern as
        /// RequestHistoryWork, but with the tick map.
        /// </summary>
        public void RequestTickHistoryWork(MDCWorkRequestTickHistoryRemote remote)
        {
            uint id = ReqNewRequestId();
            lock (HistoryTickMappings)
            {
                HistoryTickMappings.Add(id, remote);
            }
            try
            {
                string exch = Financial.ExchMC2MDC(remote.LocalWork.Exchange);
                string code = remote.LocalWork.Symbol;

                MdcCSApi.RequestArgument reqArg;
                // With no start time, the request goes back 12 hours from the end time and is
                // limited to TickCount, newest first; with a start time it goes 12 hours forward,
                // oldest first.
                if (remote.LocalWork.StartTime == DateTime.MinValue)
                {
                    // 往回請求一定的 Ticks
                    // 排序方式 Order 設定 = Descending
                    reqArg = new MdcCSApi.RequestArgument(
                        id,
                        exch,
                        code,
                        MdcCSApi.DataType.Tick,
                        MdcCSApi.DockMode.Auto,
                        false,
                        remote.LocalWork.EndTime - new TimeSpan(12, 0, 0), // 往回 12 小時
                        remote.LocalWork.EndTime,
                        0,
                        MdcCSApi.Condition.NA,
                        MdcCSApi.TimeZone.Local,
                        MdcCSApi.Order.Desc,
                        remote.LocalWork.TickCount);
                }
                else
                {
                    // 往後請求一定的 Ticks
                    // 排序方式 Order 設定 = Ascending
                    reqArg = new MdcCSApi.RequestArgument(
                        id,
                        exch,
                        code,
                        MdcCSApi.DataType.Tick,
                        MdcCSApi.DockMode.Auto,
                        false,
                        remote.LocalWork.StartTime,
                        remote.LocalWork.StartTime + new TimeSpan(12, 0, 0), // 往後 12 小時
                        0,
                        MdcCSApi.Condition.NA,
                        MdcCSApi.TimeZone.Local,
                        MdcCSApi.Order.Asc,
                        remote.LocalWork.TickCount);
                }
                HistoryRequest(reqArg);
                RaiseLastSend();
            }
            catch (Exception ex)
            {
                lock (HistoryTickMappings)
                {
                    HistoryTickMappings.Remove(id);
                }
                throw;
            }
        }

        /// <summary>
        /// Only Tick-type data is converted; any other data type leaves the array full of nulls.
        /// </summary>
        protected void doHistoryTickResponse(MdcCSApi.RequestArgument Argument, MdcCSApi.HistoryResponse Response){
            MDCWorkRequestTickHistoryRemote remote = null;
            lock (HistoryTickMappings)
            {
                if (HistoryTickMappings.TryGetValue(Argument.RequestId, out remote))
                {
                    HistoryTickMappings.Remove(Argument.RequestId);
                }
            }

            if (remote != null)
            {
                if (Response.ErrorCode == 0)
                {
                    Tick tk = null;
                    Tick[] ticks = new Tick[Response.Datas.Count];
                    if (Response.Datas.Count > 0)
                    {
                        int j = 0;
                        switch (Response.RespDataType)
                        {
                            case MdcCSApi.ResponseDataType.Tick:
                                // Descending answers arrive newest first and are reversed here
                                // into time order; ticks is sized to the raw count, so a skipped
                                // record leaves a null slot at the end.
                                for (int i = Response.Datas.Count; i > 0; i--)
                                {
                                    // For example, with 3 records, i runs 3, 2, 1. Descending
                                    // reads indexes 2, 1, 0; ascending reads Count - i, which is
                                    // 0, 1, 2.
                                    MdcCSApi.Mdcs_Tick srcTk = (MdcCSApi.Mdcs_Tick)Response.Datas[(Argument.Order == MdcCSApi.Order.Desc) ? i - 1 : Response.Datas.Count - i];
                                    try
                                    {
                                        tk = new Tick();
                                        tk.Time = srcTk.DateTime;
                                        tk.Price = srcTk.Price;
                                        tk.Volume = srcTk.Volume;
                                        ticks[j] = tk;                                        
                                    }
                                    catch { j--; }
                                    j++;
                                }
                                 break;
                        }
                        if(j < Response.Datas.Count )
                        {
                            WriteLog(LogState.Warning, string.Format("查詢Tick資料異常,原始資料{0}筆,僅轉換{1}筆,請連絡歷史資料提供者", Response.Datas.Count, j));
                        }
                    }
                    remote.Response(ticks);
                }
                else
                {
                    remote.ResponseError(string.Format("({0}){1}", Response.ErrorCode, Response.ErrorMessage));
                }
            }
        }
    }
}
