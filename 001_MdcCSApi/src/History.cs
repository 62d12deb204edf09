/*
 * Carries history requests to the native library and history answers back. The caller builds a
 * RequestArgument, and ToNative flattens it into Mdcs_RequestArgument with dates and times packed
 * as integers. The native copy that arrives with the answer is rebuilt into a RequestArgument.
 * HistoryResponse unmarshals the answer's header and then copies each record into a list of boxed
 * values, as Mdcs_Tick or Mdcs_Candlestick according to RespDataType. The tick and bar structs
 * turn their packed date and time into a DateTime through ApiEntry.ToDateTime.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MdcCSApi
{
    /// <summary>
    /// One history request; sent to the native library as Mdcs_RequestArgument and handed back
    /// with its answer, so RequestId ties the two together.
    /// </summary>
    public class RequestArgument
    {
        public RequestArgument(uint requestId, string exchangeAbbr, string commodityCode, DataType dataType, DockMode dockMode,
            bool realtime, DateTime startDateTime, DateTime endDateTime, int dockValue, Condition condition,
            TimeZone timeZone, Order order, int top)
        {
            RequestId = requestId;
            ExchangeAbbr = exchangeAbbr;
            CommodityCode = commodityCode;
            DataType = dataType;
            DockMode = dockMode;
            Realtime = realtime;
            StartDateTime = startDateTime;
            EndDateTime = endDateTime;
            DockValue = dockValue;
            Condition = condition;
            TimeZone = timeZone;
            Order = order;
            Top = top;
        }

        /// <summary>
        /// Realtime crosses the boundary as an int, so any nonzero value reads back as true. Each
        /// packed date and time pair is turned back into a single DateTime by ApiEntry.ToDateTime.
        /// </summary>
        internal RequestArgument(Mdcs_RequestArgument arg)
            : this(arg.RequestId, arg.ExchangeAbbr, arg.CommodityCode, arg.DataType, arg.DockMode, arg.Realtime != 0,
                  ApiEntry.ToDateTime(arg.StartDate, arg.StartTime), ApiEntry.ToDateTime(arg.EndDate, arg.EndTime),
                  arg.DockValue, arg.Condition, arg.TimeZone, arg.Order, arg.Top)
        {
        }

        /// <summary>
        /// Dates go to the wire as yyyymmdd and times as hhmmssfff.
        /// </summary>
        internal Mdcs_RequestArgument ToNative()
        {
            Mdcs_RequestArgument arg = new Mdcs_RequestArgument();
            arg.RequestId = RequestId;
            arg.ExchangeAbbr = ExchangeAbbr;
            arg.CommodityCode = CommodityCode;
            arg.DataType = DataType;
            arg.DockMode = DockMode;
            arg.Realtime = Realtime ? 1 : 0;
            arg.DockValue = DockValue;
            arg.Condition = Condition;
            // Year times 10000 plus month times 100 plus day packs the date as yyyymmdd. The
            // DateTime's components are taken as they stand: its Kind is not consulted and no
            // conversion happens here. TimeZone is passed along unchanged.
            arg.StartDate = StartDateTime.Year * 10000 + StartDateTime.Month * 100 + StartDateTime.Day;
            arg.StartTime = ToHhmmssfff(StartDateTime);
            arg.EndDate = EndDateTime.Year * 10000 + EndDateTime.Month * 100 + EndDateTime.Day;
            arg.EndTime = ToHhmmssfff(EndDateTime);
            arg.TimeZone = TimeZone;
            arg.Order = Order;
            arg.Top = Top;
            return arg;
        }

        /// <summary>
        /// Packs a time as hhmmssfff. For 14:05:09.007 this gives 14*10000000 + 5*100000 + 9*1000 +
        /// 7 = 140509007. Anything finer than a millisecond is dropped, and the largest result,
        /// 235959999, fits an int.
        /// </summary>
        private static int ToHhmmssfff(DateTime dt)
        {
            return dt.Hour * 10000000 + dt.Minute * 100000 + dt.Second * 1000 + dt.Millisecond;
        }

        public uint RequestId
        {
            get;
            private set;
        }
        public string ExchangeAbbr
        {
            get;
            private set;
        }
        public string CommodityCode
        {
            get;
            private set;
        }
        public DataType DataType
        {
            get;
            private set;
        }
        public DockMode DockMode
        {
            get;
            private set;
        }
        public bool Realtime
        {
            get;
            private set;
        }
        public DateTime StartDateTime
        {
            get;
            private set;
        }
        public DateTime EndDateTime
        {
            get;
            private set;
        }
        public int DockValue
        {
            get;
            private set;
        }
        public Condition Condition
        {
            get;
            private set;
        }
        public TimeZone TimeZone
        {
            get;
            private set;
        }
        public Order Order
        {
            get;
            private set;
        }
        /// <summary>
        /// Above 0 cuts the answer to this many records, taken in the requested order.
        /// </summary>
        public int Top
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// The answer to one history request: ErrorCode 0 and Datas holding Mdcs_Tick or
    /// Mdcs_Candlestick values as RespDataType says.
    /// </summary>
    public class HistoryResponse
    {
        internal HistoryResponse(IntPtr pResponse)
        {
            Mdcm_HistoryResponse resp = (Mdcm_HistoryResponse)Marshal.PtrToStructure(pResponse, typeof(Mdcm_HistoryResponse));
            ErrorCode = resp.ErrorCode;
            ErrorMessage = resp.ErrorMessage;
            RespDataType = resp.RespDataType;
            // Count is cast to int only to set the capacity. A Count of 0 leaves the list empty,
            // and Datas is never read.
            Datas = new List<object>((int)resp.Count);
            // Any RespDataType other than Tick is read as Mdcs_Candlestick.
            Type type = (RespDataType == ResponseDataType.Tick) ? typeof(Mdcs_Tick) : typeof(Mdcs_Candlestick);
            // Records lie end to end, so record i starts i times size bytes past Datas. This
            // stride holds only while the managed struct's size equals the native record's size.
            int size = Marshal.SizeOf(type);
            // Records are read whatever ErrorCode holds. Each element is a boxed struct, so a
            // reader casts it, for example (Mdcs_Tick)Datas[0].
            for (int i = 0; i < resp.Count; ++i)
                Datas.Add(Marshal.PtrToStructure(resp.Datas + i * size, type));
        }

        public int ErrorCode
        {
            get;
            private set;
        }
        public string ErrorMessage
        {
            get;
            private set;
        }
        public ResponseDataType RespDataType
        {
            get;
            private set;
        }
        public List<object> Datas
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// One trade; Date is yyyymmdd and Time hhmmssfff, in the exchange's time.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct Mdcs_Tick
    {
        public int Date;
        public int Time;
        public double Price;
        public uint Volume;

        public DateTime DateTime
        {
            // Computed from Date and Time on each read, so it always reflects their current
            // values.
            get { return ApiEntry.ToDateTime(Date, Time); }
        }
    }

    /// <summary>
    /// One bar; Date and Time give the start of its period, as in Mdcs_Tick.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct Mdcs_Candlestick
    {
        public int Date;
        public int Time;
        public double OpenPrice;
        public double HighestPrice;
        public double LowestPrice;
        public double ClosePrice;
        public uint TotalVolume;

        public DateTime DateTime
        {
            // Computed on each read in the same way as Mdcs_Tick.DateTime.
            get { return ApiEntry.ToDateTime(Date, Time); }
        }
    }

    /// <summary>
    /// Native history answer; Datas points at Count records owned by the native library for the
    /// callback's duration.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct Mdcm_HistoryResponse
    {
        public int ErrorCode;
        /// <summary>
        /// The error text lives inline in the record as a fixed 128-character field rather than
        /// behind a pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string ErrorMessage;
        public ResponseDataType RespDataType;
        public uint Count;
        public IntPtr Datas;
    }
}
