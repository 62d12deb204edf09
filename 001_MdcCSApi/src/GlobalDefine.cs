/*
 * Defines the named codes and bit masks used to describe market-data requests, responses, columns,
 * sessions and connections, plus one struct laid out for native interop. Flag enums give each
 * option its own bit so several can be ORed into one value, while plain enums hold a single code
 * each. Mdcs_RequestArgument packs a request into a fixed byte layout, so its field order and the
 * underlying sizes of the enums it holds must stay as declared.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace MdcCSApi
{
    /// <summary>
    /// Not a flag set: Candlestick is 3, which is Tick|Depth, so these codes cannot be combined or
    /// tested bit by bit.
    /// </summary>
    public enum ResponseDataType : int
    {
        Tick = 0x01,
        Depth = 0x02,
        Candlestick = 0x03
    }
    /// <summary>
    /// Snapshot and Realtime use the low bits and LastRecord sits at bit 16, so it can ride along
    /// with either, e.g. Snapshot|LastRecord = 0x10001; test it with a mask, not equality.
    /// </summary>
    [Flags]
    public enum QuotationState : int
    {
        Snapshot = 0x01,
        Realtime = 0x02,
        LastRecord = 0x10000
    }
    /// <summary>
    /// Two groups share one value: the low bits give the stage (open, update, close) and 0x10/0x20
    /// the source, so Update|History is 0x22.
    /// </summary>
    [Flags]
    public enum RespDataStatus : int
    {
        Open = 0x01,
        Update = 0x02,
        Close = 0x04,

        Realtime = 0x10,
        History = 0x20,
    }
    /// <summary>
    /// Backed by short, as is TimeZone below; the request struct relies on this two-byte size for
    /// its layout.
    /// </summary>
    public enum Order : short
    {
        Asc = 0,
        Desc = 1
    }
    public enum TimeZone : short
    {
        Local = 0,
        Utc = 1
    }
    /// <summary>
    /// Column selector with one bit per column; the twelve members use bits 0 to 11.
    /// </summary>
    [Flags]
    public enum QuotColumnBasic : long
    {
        TsState = 0x0000000000000001,
        TradingDay = 0x0000000000000002,
        UpperLimitPrice = 0x0000000000000004,
        LowerLimitPrice = 0x0000000000000008,
        SettlementPrice = 0x0000000000000010,
        PreSettlementPrice = 0x0000000000000020,
        PreClosePrice = 0x0000000000000040,
        PreOpenInterest = 0x0000000000000080,
        TsKind = 0x0000000000000100,
        ClosePrice = 0x0000000000000200,
        ReferencePrice = 0x0000000000000400,
        Utc = 0x0000000000000800
    }
    /// <summary>
    /// Nineteen deal columns on bits 0 to 18; a request mask is built by ORing the wanted members.
    /// </summary>
    [Flags]
    public enum QuotColumnDeal : long
    {
        Date = 0x0000000000000001,
        Time = 0x0000000000000002,
        LastPrice = 0x0000000000000004,
        OpenPrice = 0x0000000000000008,
        TradeCondition = 0x0000000000000010,
        Amount = 0x0000000000000020,
        TotalAmount = 0x0000000000000040,
        HighestPrice = 0x0000000000000080,
        LowestPrice = 0x0000000000000100,
        Volume = 0x0000000000000200,
        TotalVolume = 0x0000000000000400,
        OpenInterest = 0x0000000000000800,
        OutStandingVolume = 0x0000000000001000,
        PriceInDepth = 0x0000000000002000,
        BidPrice = 0x0000000000004000,
        AskPrice = 0x0000000000008000,
        BidVolume = 0x0000000000010000,
        AskVolume = 0x0000000000020000,
        OTCVolume = 0x0000000000040000
    }
    public enum TradeCondition : int
    {
        Regular = 0,
        ComboToCombo = 1,
        ComboToLeg = 2,
        OddLot = 3,
        NonDirectOffExchange = 4,
        Late = 5,
        Auction = 6,
        DirectOffExchange = 7,
        AutomaticInternalized = 8,
        Overseas = 9,
    }
    /// <summary>
    /// No explicit values, so Unknow is 0 and Ask is 5; inserting a member shifts every later
    /// number.
    /// </summary>
    public enum PriceInDepth : int
    {
        Unknow,
        Bid,
        CloseBid,
        Between,
        CloseAsk,
        Ask
    }
    /// <summary>
    /// Price and volume of the same side and level share one bit, so asking for BidPrice1 also
    /// selects BidVolume1, and ToString may print either name. Level n bid is bit 2n and ask is bit
    /// 2n+1: level 1 bid is 0x4 (bit 2), level 20 ask is bit 41. The long base is needed because
    /// level 15 ask reaches bit 31 and level 16 starts at bit 32.
    /// </summary>
    [Flags]
    public enum QuotColumnDepth : long
    {
        Date = 0x0000000000000001,
        Time = 0x0000000000000002,
        BidPrice1 = 0x0000000000000004,
        BidVolume1 = 0x0000000000000004,
        AskPrice1 = 0x0000000000000008,
        AskVolume1 = 0x0000000000000008,

        BidPrice2 = 0x0000000000000010,
        BidVolume2 = 0x0000000000000010,
        AskPrice2 = 0x0000000000000020,
        AskVolume2 = 0x0000000000000020,

        BidPrice3 = 0x0000000000000040,
        BidVolume3 = 0x0000000000000040,
        AskPrice3 = 0x0000000000000080,
        AskVolume3 = 0x0000000000000080,

        BidPrice4 = 0x0000000000000100,
        BidVolume4 = 0x0000000000000100,
        AskPrice4 = 0x0000000000000200,
        AskVolume4 = 0x0000000000000200,

        BidPrice5 = 0x0000000000000400,
        BidVolume5 = 0x0000000000000400,
        AskPrice5 = 0x0000000000000800,
        AskVolume5 = 0x0000000000000800,

        BidPrice6 = 0x0000000000001000,
        BidVolume6 = 0x0000000000001000,
        AskPrice6 = 0x0000000000002000,
        AskVolume6 = 0x0000000000002000,

        BidPrice7 = 0x0000000000004000,
        BidVolume7 = 0x0000000000004000,
        AskPrice7 = 0x0000000000008000,
        AskVolume7 = 0x0000000000008000,

        BidPrice8 = 0x0000000000010000,
        BidVolume8 = 0x0000000000010000,
        AskPrice8 = 0x0000000000020000,
        AskVolume8 = 0x0000000000020000,

        BidPrice9 = 0x0000000000040000,
        BidVolume9 = 0x0000000000040000,
        AskPrice9 = 0x0000000000080000,
        AskVolume9 = 0x0000000000080000,

        BidPrice10 = 0x0000000000100000,
        BidVolume10 = 0x0000000000100000,
        AskPrice10 = 0x0000000000200000,
        AskVolume10 = 0x0000000000200000,

        BidPrice11 = 0x0000000000400000,
        BidVolume11 = 0x0000000000400000,
        AskPrice11 = 0x0000000000800000,
        AskVolume11 = 0x0000000000800000,

        BidPrice12 = 0x0000000001000000,
        BidVolume12 = 0x0000000001000000,
        AskPrice12 = 0x0000000002000000,
        AskVolume12 = 0x0000000002000000,

        BidPrice13 = 0x0000000004000000,
        BidVolume13 = 0x0000000004000000,
        AskPrice13 = 0x0000000008000000,
        AskVolume13 = 0x0000000008000000,

        BidPrice14 = 0x0000000010000000,
        BidVolume14 = 0x0000000010000000,
        AskPrice14 = 0x0000000020000000,
        AskVolume14 = 0x0000000020000000,

        BidPrice15 = 0x0000000040000000,
        BidVolume15 = 0x0000000040000000,
        AskPrice15 = 0x0000000080000000,
        AskVolume15 = 0x0000000080000000,

        BidPrice16 = 0x0000000100000000,
        BidVolume16 = 0x0000000100000000,
        AskPrice16 = 0x0000000200000000,
        AskVolume16 = 0x0000000200000000,

        BidPrice17 = 0x0000000400000000,
        BidVolume17 = 0x0000000400000000,
        AskPrice17 = 0x0000000800000000,
        AskVolume17 = 0x0000000800000000,

        BidPrice18 = 0x0000001000000000,
        BidVolume18 = 0x0000001000000000,
        AskPrice18 = 0x0000002000000000,
        AskVolume18 = 0x0000002000000000,

        BidPrice19 = 0x0000004000000000,
        BidVolume19 = 0x0000004000000000,
        AskPrice19 = 0x0000008000000000,
        AskVolume19 = 0x0000008000000000,

        BidPrice20 = 0x0000010000000000,
        BidVolume20 = 0x0000010000000000,
        AskPrice20 = 0x0000020000000000,
        AskVolume20 = 0x0000020000000000,
    }
    public enum PriceScaleKind : int
    {
        Default = 0,
        Nearest = 1,
        Spread = 2
    }
    /// <summary>
    /// Failures are negative, Success is zero and SubscribeExist is positive, so a "less than zero"
    /// check treats an existing subscription as not an error.
    /// </summary>
    public enum Result : int
    {
        BufferNotEnough = -11,
        AlreadyExist = -10,     //for subscribe when already subscribed
        RequestDenied = -9,
        UnsubscribeNotExist = -8,
        SubscribeDenied = -7,   //no implement in server or no enough premission
        MissImplement = -6,
        InvalidRId = -5,
        InvalidArgument = -4,
        SessionNotComplete = -3,
        SessionNotExist = -2,
        Fail = -1,
        Success = 0,
        SubscribeExist = 1
    }
    [Flags]
    public enum QuotationType : int
    {
        Deal = 0x0001,
        Depth = 0x0002,
        /// <summary>
        /// -1 sets every bit of the int, so All includes Deal, Depth and any other bit.
        /// </summary>
        All = -1
    }
    public enum ScopeMode : int
    {
        Always = 0,
        LExGn = 1,
        LxGEn = 2,
        Gn = 3,
        GEn = 4,
        LEx = 5,
        Lx = 6
    }
    /// <summary>
    /// Four independent bits that can be combined, e.g. Clear_Deal|Clear_Depth = 0x6.
    /// </summary>
    [Flags]
    public enum TradeSessionAction : int
    {
        Clear_BasicImpl = 0x1,
        Clear_Deal = 0x2,
        Clear_Depth = 0x4,
        Clear_ExpireRemove = 0x8
    }
    /// <summary>
    /// A single state, not flags; 7 and 8 have no member, so casting them gives an unnamed value.
    /// </summary>
    public enum TradeSessionState : int
    {
        Stop = 0x0,
        Start = 0x1,
        Clear = 0x2,
        Open = 0x3,
        Close = 0x4,
        PreOpen = 0x5,
        Suspend = 0x6,
        Remove = 0x9,
    }
    public enum TradeSessionKind : int
    {
        Normal = 0x0,
        T1 = 0x1,
    }

    /// <summary>
    /// Sequential with Pack=4 keeps fields in declared order with at most four-byte alignment. With
    /// the default Ansi char set each ByValTStr becomes an inline byte array of 24 or 32 bytes, and
    /// longer strings are cut to fit. Reordering fields or changing an enum's base type moves every
    /// later offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=4)]
    internal struct Mdcs_RequestArgument
    {
        public uint RequestId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
        public string ExchangeAbbr;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string CommodityCode;
        /// <summary>
        /// DataType has no zero member, so a default-constructed argument carries the unnamed code
        /// 0 until this is set.
        /// </summary>
        public DataType DataType;
        public DockMode DockMode;

        public int Realtime;

        public Int32 DockValue;
        public Condition Condition;
        public Int32 StartDate;
        public Int32 StartTime;
        public Int32 EndDate;
        public Int32 EndTime;
        /// <summary>
        /// The two short-backed enums share one four-byte slot: TimeZone at offset 96, Order at 98,
        /// so Top lands at 100 and the struct is 104 bytes.
        /// </summary>
        public TimeZone TimeZone;
        public Order Order;
        public Int32 Top;
    }

    /// <summary>
    /// Log switches handed to mdca_log_flag; None turns the native log off.
    /// </summary>
    [Flags]
    public enum LogFlag : int
    {
        None = 0
    }
    /// <summary>
    /// Numbering starts at 1, so default(CommodityMethod) is not any named method.
    /// </summary>
    public enum CommodityMethod : int
    {
        Create = 1,
        Update = 2,
        Delete = 3
    }
    /// <summary>
    /// A start goes Connecting, Connected, Initializing, Downloading, InitializationComplete and
    /// Running; ErrorAccount, ErrorCommodity and KickedOut end it, and a close reports
    /// Disconnecting then Disconnected.
    /// </summary>
    public enum ConnectionState : int
    {
        /// <summary>
        /// 0 is not a named state, so a zero value means no state was assigned.
        /// </summary>
        Connecting = 1,
        Connected = 2,
        Initializing = 3,
        Downloading = 4,
        InitializationComplete = 5,
        Running = 6,
        Disconnecting = 7,
        Disconnected = 8,
        ErrorAccount = 9,
        ErrorCommodity = 10,
        KickedOut = 11
    }
    /// <summary>
    /// Same numbers as ResponseDataType, so a response names the kind that was asked for.
    /// </summary>
    public enum DataType : int
    {
        Tick = 0x01,
        Candlestick = 0x03
    }
    /// <summary>
    /// Like Condition and ContractMode, only the zero member is named; other numbers can still be
    /// cast in and passed through.
    /// </summary>
    public enum DockMode : int
    {
        Auto = 0
    }
    public enum Condition : int
    {
        NA = 0
    }
    /// <summary>
    /// S* are securities (stock, warrant, index, stock and index options), F* are futures
    /// (commodity, index, stock, currency, interest) and FQ* options on futures.
    /// </summary>
    public enum CommodityCategory : int
    {
        STKC = 1,
        STKCWTC = 2,
        SIDXC = 3,
        SSTCO = 4,
        SIDXO = 5,
        FFUTC = 6,
        FIDXC = 7,
        FSTKC = 8,
        FCURC = 9,
        FINTC = 10,
        FQEF = 11,
        FQSTK = 12
    }
    public enum ContractMode : int
    {
        None = 0
    }
    /// <summary>
    /// Call and Put are separate bits, so a value can hold one, both (0x3) or neither.
    /// </summary>
    [Flags]
    public enum CommodityCondition : int
    {
        Call = 0x1,
        Put = 0x2
    }

}
