/*
 * Copies native commodity records into managed objects. CommodityResponse reads a native answer
 * that holds two counted arrays. It walks each array by adding the element's marshalled size to
 * the array's base pointer, and builds one MdcmCommodityRoot or Commodity per element. Each
 * Commodity constructor unmarshals one Mdcm_Commodity and copies its fields into properties. No
 * pointer into native memory is kept afterwards, so the objects stay usable after the native
 * answer is gone.
 */
using System;
using System.Runtime.InteropServices;

namespace MdcCSApi
{
    /// <summary>
    /// Managed copy of a native commodity (one tradable code under a commodity root).
    /// </summary>
    public class Commodity
    {
        internal Commodity(IntPtr pCommodity)
        {
            // PtrToStructure copies the record's bytes into a managed struct. The fixed-width text
            // fields become .NET strings at this step.
            Mdcm_Commodity cmm = (Mdcm_Commodity)Marshal.PtrToStructure(pCommodity, typeof(Mdcm_Commodity));
            this.ExchangeAbbr = cmm.ExchangeAbbr;
            this.CommRootAbbr = cmm.CommRootAbbr;
            this.Code = cmm.Code;
            // Name arrives as raw bytes rather than as a ByValTStr, so it can be decoded as UTF-8
            // instead of through the default marshalling charset used for the other text fields.
            this.Name = System.Text.Encoding.UTF8.GetString(ApiEntry.FixNull(cmm.Name));
            this.Category = cmm.Category;
            this.CategoryCondition = cmm.CategoryCondition;
            this.StrikePrice = cmm.StrikePrice;
            // 0 (no expiry) gives DateTime.MinValue.
            this.ExpireDate = ApiEntry.ToDateTime(cmm.ExpireDate);
        }

        public string ExchangeAbbr
        {
            get;
            internal set;
        }
        public string CommRootAbbr
        {
            get;
            internal set;
        }
        public string Code
        {
            get;
            internal set;
        }
        public string Name
        {
            get;
            internal set;
        }
        public CommodityCategory Category
        {
            get;
            internal set;
        }
        public CommodityCondition CategoryCondition
        {
            get;
            internal set;
        }
        public double StrikePrice
        {
            get;
            internal set;
        }
        public DateTime ExpireDate
        {
            get;
            internal set;
        }
    }

    /// <summary>
    /// The answer to one commodity request: the matching roots and commodities.
    /// </summary>
    public class CommodityResponse
    {
        internal CommodityResponse(MdcSession conn, IntPtr pResponse)
        {
            Mdcm_CommodityResponse resp = (Mdcm_CommodityResponse)Marshal.PtrToStructure(pResponse, typeof(Mdcm_CommodityResponse));
            // RootCount is a uint used directly as the array length. A count of 0 gives an empty
            // array, and the loop never reads Roots.
            CommodityRoots = new MdcmCommodityRoot[resp.RootCount];
            // Element i starts at Roots plus i times the marshalled size of Mdcm_CommodityRoot;
            // element 2, for example, lies two record sizes past the base. The managed struct's
            // size must therefore equal the native record's size.
            for (int i = 0; i < CommodityRoots.Length; ++i)
                CommodityRoots[i] = new MdcmCommodityRoot(conn, resp.Roots + i * Marshal.SizeOf(typeof(Mdcm_CommodityRoot)));
            Commoditys = new Commodity[resp.CommodityCount];
            // The same stride walk applies to the commodity array, using the size of
            // Mdcm_Commodity.
            for (int i = 0; i < Commoditys.Length; ++i)
                Commoditys[i] = new Commodity(resp.Commoditys + i * Marshal.SizeOf(typeof(Mdcm_Commodity)));
        }

        public MdcmCommodityRoot[] CommodityRoots
        {
            get;
            private set;
        }
        public Commodity[] Commoditys
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Native commodity record; Pack=4 and the field order are shared with the native library.
    /// ExpireDate is yyyymmdd, 0 when none.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct Mdcm_Commodity
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
        public string ExchangeAbbr;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string CommRootAbbr;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string Code;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] Name;
        public CommodityCategory Category;
        public CommodityCondition CategoryCondition;
        /// <summary>
        /// With Pack=4 this double can sit on a 4-byte boundary rather than an 8-byte one. Adding,
        /// removing or reordering a field before it shifts every later offset and misreads native
        /// memory.
        /// </summary>
        public double StrikePrice;
        public int ExpireDate;
    }

    /// <summary>
    /// Native commodity answer: two arrays owned by the native library for the callback's duration.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct Mdcm_CommodityResponse
    {
        public uint RootCount;
        /// <summary>
        /// Under Pack=4 this pointer starts at a 4-byte offset after RootCount, even where pointers
        /// are 8 bytes wide.
        /// </summary>
        public IntPtr Roots;
        public uint CommodityCount;
        public IntPtr Commoditys;
    }
}
