/*
 * Mirrors the native quotation record, so the native library's pointer can be copied into managed
 * memory with one PtrToStructure call. A quotation holds the exchange and commodity strings,
 * followed inline by three parts: basic, deal and depth. Each part opens with a flag pair, and the
 * flag structs test their Exist and Update masks against a set of columns. Every struct uses
 * sequential layout with Pack=4, so the field order and types fix the byte offsets the native side
 * expects.
 */
using System;
using System.Runtime.InteropServices;

namespace MdcCSApi
{
    /// <summary>
    /// One commodity's quotation as handed to OnQuotationChange: always its full current state,
    /// with each part's _flag telling which columns exist and which this update changed. The
    /// layout (Pack=4, field order) is shared with the native library, which passes this record.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class Mdcs_Quotation
    {
        /// <summary>
        /// A fixed-width text buffer: the string is read from bytes inside the record, not from a
        /// separate pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
        public string Exchange;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string Commodity;
        /// <summary>
        /// The three parts are value-type fields, so their bytes follow one another inline rather
        /// than sitting behind pointers. Reordering them, or turning one into a class, breaks every
        /// later offset.
        /// </summary>
        public Mdcs_Basic Basic;
        public Mdcs_Deal Deal;
        public Mdcs_Depth Depth;
    }

    /// <summary>
    /// Session columns (QuotColumnBasic). TradingDay is yyyymmdd; Utc is the exchange's offset
    /// from UTC in minutes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct Mdcs_Basic
    {
        /// <summary>
        /// Each part begins with its flag pair, so a reader can check which of the following
        /// columns the quotation holds and which this update changed before using them.
        /// </summary>
        public Mdcs_BasicFlag _flag;
        public TradeSessionState TsState;
        public int TradingDay;
        public double UpperLimitPrice;
        public double LowerLimitPrice;
        public double SettlementPrice;
        public double PreSettlementPrice;
        public double PreClosePrice;
        /// <summary>
        /// A uint among doubles: changing any field's type changes its size and moves every field
        /// after it.
        /// </summary>
        public uint PreOpenInterest;
        public TradeSessionKind TsKind;
        public double ClosePrice;
        public double ReferencePrice;
        public int Utc;
    }

    /// <summary>
    /// Trade columns (QuotColumnDeal). Date is yyyymmdd and Time hhmmssfff, in the exchange's
    /// time; DateTime joins them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct Mdcs_Deal
    {
        public Mdcs_DealFlag _flag;
        public int Date;
        public int Time;
        /// <summary>
        /// Under Pack=4 the doubles can start on 4-byte boundaries. The native record must be
        /// packed the same way for these offsets to agree.
        /// </summary>
        public double LastPrice;
        public double OpenPrice;
        public TradeCondition TradeCondition;
        public double Amount;
        public double TotalAmount;
        public double HighestPrice;
        public double LowestPrice;
        public uint Volume;
        public uint TotalVolume;
        public uint OpenInterest;
        public uint OutStandingVolume;
        public PriceInDepth PriceInDepth;
        public double BidPrice;
        public double AskPrice;
        public uint BidVolume;
        public uint AskVolume;
        public uint OTCVolume;

        /// <summary>
        /// Computed on each read, like Mdcs_Tick.DateTime. Basic.Utc is not applied, so the value
        /// stays in the exchange's time.
        /// </summary>
        public System.DateTime DateTime
        {
            get { return ApiEntry.ToDateTime(Date, Time); }
        }
    }

    /// <summary>
    /// Order book columns (QuotColumnDepth): 20 levels, each bid and ask price with its volume.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct Mdcs_Depth
    {
        public Mdcs_DepthFlag _flag;
        public int Date;
        public int Time;
        /// <summary>
        /// Each level is four fields in the order bid price, ask price, bid volume, ask volume. The
        /// levels are separate named fields rather than an array, so level n is reached by name,
        /// for example BidPrice3 for the third bid.
        /// </summary>
        public double BidPrice1;
        public double AskPrice1;
        public uint BidVolume1;
        public uint AskVolume1;
        public double BidPrice2;
        public double AskPrice2;
        public uint BidVolume2;
        public uint AskVolume2;
        public double BidPrice3;
        public double AskPrice3;
        public uint BidVolume3;
        public uint AskVolume3;
        public double BidPrice4;
        public double AskPrice4;
        public uint BidVolume4;
        public uint AskVolume4;
        public double BidPrice5;
        public double AskPrice5;
        public uint BidVolume5;
        public uint AskVolume5;
        public double BidPrice6;
        public double AskPrice6;
        public uint BidVolume6;
        public uint AskVolume6;
        public double BidPrice7;
        public double AskPrice7;
        public uint BidVolume7;
        public uint AskVolume7;
        public double BidPrice8;
        public double AskPrice8;
        public uint BidVolume8;
        public uint AskVolume8;
        public double BidPrice9;
        public double AskPrice9;
        public uint BidVolume9;
        public uint AskVolume9;
        public double BidPrice10;
        public double AskPrice10;
        public uint BidVolume10;
        public uint AskVolume10;
        public double BidPrice11;
        public double AskPrice11;
        public uint BidVolume11;
        public uint AskVolume11;
        public double BidPrice12;
        public double AskPrice12;
        public uint BidVolume12;
        public uint AskVolume12;
        public double BidPrice13;
        public double AskPrice13;
        public uint BidVolume13;
        public uint AskVolume13;
        public double BidPrice14;
        public double AskPrice14;
        public uint BidVolume14;
        public uint AskVolume14;
        public double BidPrice15;
        public double AskPrice15;
        public uint BidVolume15;
        public uint AskVolume15;
        public double BidPrice16;
        public double AskPrice16;
        public uint BidVolume16;
        public uint AskVolume16;
        public double BidPrice17;
        public double AskPrice17;
        public uint BidVolume17;
        public uint AskVolume17;
        public double BidPrice18;
        public double AskPrice18;
        public uint BidVolume18;
        public uint AskVolume18;
        public double BidPrice19;
        public double AskPrice19;
        public uint BidVolume19;
        public uint AskVolume19;
        /// <summary>
        /// The twentieth level closes the record, so its four fields are the last bytes read from
        /// native memory.
        /// </summary>
        public double BidPrice20;
        public double AskPrice20;
        public uint BidVolume20;
        public uint AskVolume20;
    }

    /// <summary>
    /// Which QuotColumnBasic columns the quotation holds (Exist) and which this update changed (Update).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct Mdcs_BasicFlag
    {
        /// <summary>
        /// Exist and Update are bit masks of the same column enum. A bit set in Update names a
        /// column that this update changed.
        /// </summary>
        public QuotColumnBasic Exist;
        public QuotColumnBasic Update;

        /// <summary>
        /// Returns true only when every requested bit is set. With columns a|b and Exist holding
        /// only a, Exist &amp; columns is a, not a|b, so this returns false while IsExistSome
        /// returns true. Passing no columns returns true here and false from IsExistSome.
        /// </summary>
        public bool IsExistAll(QuotColumnBasic columns)
        {
            return (Exist & columns) == columns;
        }
        public bool IsExistSome(QuotColumnBasic columns)
        {
            return (Exist & columns) != 0;
        }
        public bool IsUpdateAll(QuotColumnBasic columns)
        {
            // Applies the same test to Update: it is true only when every listed column changed in
            // this update.
            return (Update & columns) == columns;
        }
        public bool IsUpdateSome(QuotColumnBasic columns)
        {
            return (Update & columns) != 0;
        }
    }

    /// <summary>
    /// Which QuotColumnDeal columns the quotation holds (Exist) and which this update changed (Update).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct Mdcs_DealFlag
    {
        /// <summary>
        /// The masks and tests mirror Mdcs_BasicFlag, over the deal columns.
        /// </summary>
        public QuotColumnDeal Exist;
        public QuotColumnDeal Update;

        public bool IsExistAll(QuotColumnDeal columns)
        {
            return (Exist & columns) == columns;
        }
        public bool IsExistSome(QuotColumnDeal columns)
        {
            return (Exist & columns) != 0;
        }
        public bool IsUpdateAll(QuotColumnDeal columns)
        {
            return (Update & columns) == columns;
        }
        /// <summary>
        /// Returns true as soon as any one listed column changed, which fits a reader that reacts
        /// to any trade change.
        /// </summary>
        public bool IsUpdateSome(QuotColumnDeal columns)
        {
            return (Update & columns) != 0;
        }
    }

    /// <summary>
    /// Which QuotColumnDepth columns the quotation holds (Exist) and which this update changed (Update).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct Mdcs_DepthFlag
    {
        /// <summary>
        /// The masks and tests mirror Mdcs_BasicFlag, over the depth columns.
        /// </summary>
        public QuotColumnDepth Exist;
        public QuotColumnDepth Update;

        public bool IsExistAll(QuotColumnDepth columns)
        {
            return (Exist & columns) == columns;
        }
        public bool IsExistSome(QuotColumnDepth columns)
        {
            return (Exist & columns) != 0;
        }
        public bool IsUpdateAll(QuotColumnDepth columns)
        {
            return (Update & columns) == columns;
        }
        public bool IsUpdateSome(QuotColumnDepth columns)
        {
            // As in the other flag structs, an empty column set always gives false here.
            return (Update & columns) != 0;
        }
    }
}
