/*
 * Holds a managed copy of one native commodity root record. The constructor keeps the owning
 * session and calls Setup. Setup reads the native block through Marshal.PtrToStructure into
 * Mdcm_CommodityRoot and copies each field into a property that only this assembly can set.
 * Because Setup is internal and overwrites every property, assembly code can refresh an existing
 * instance from a new pointer without replacing the object.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace MdcCSApi
{
    public class MdcmCommodityRoot
    {
        /// <summary>
        /// Set once by the constructor; Setup does not change it.
        /// </summary>
        internal MdcSession conn_;

        internal MdcmCommodityRoot(MdcSession conn, IntPtr pCommodityRoot)
        {
            conn_ = conn;
            Setup(pCommodityRoot);
        }

        internal void Setup(IntPtr pCommodityRoot)
        {
            // PtrToStructure copies the whole block into a managed struct. The pointer is read
            // only during this call, and the properties stay managed copies afterwards.
            Mdcm_CommodityRoot cmm = (Mdcm_CommodityRoot)Marshal.PtrToStructure(pCommodityRoot, typeof(Mdcm_CommodityRoot));
            this.Exch = cmm.Exch;
            this.Abbr = cmm.Abbr;
            this.Category = cmm.Category;
            // Name is raw UTF-8 bytes in a fixed 64-byte field. FixNull cuts it at the first zero
            // byte so that the unused tail does not become null characters in the string.
            this.Name = System.Text.Encoding.UTF8.GetString(ApiEntry.FixNull(cmm.Name));
            this.DailyLimit = cmm.DailyLimit;
            this.ExchangeAbbr = cmm.ExchangeAbbr;
            this.HolidayAbbr = cmm.HolidayAbbr;
            this.Currency = cmm.Currency;
            this.TradeSessionAbbr = cmm.TradeSessionAbbr;
            this.PriceScaleAbbr = cmm.PriceScaleAbbr;
            this.ContractMode = cmm.ContractMode;
            this.TargetExchAbbr = cmm.TargetExchAbbr;
            this.TargetCommCode = cmm.TargetCommCode;
        }

        public string Exch
        {
            get;
            internal set;
        }
        public string Abbr
        {
            get;
            internal set;
        }
        public CommodityCategory Category
        {
            get;
            internal set;
        }
        public string Name
        {
            get;
            internal set;
        }
        public double DailyLimit
        {
            get;
            internal set;
        }
        public string ExchangeAbbr
        {
            get;
            internal set;
        }
        public string HolidayAbbr
        {
            get;
            internal set;
        }
        public string Currency
        {
            get;
            internal set;
        }
        public string TradeSessionAbbr
        {
            get;
            internal set;
        }
        public string PriceScaleAbbr
        {
            get;
            internal set;
        }
        public ContractMode ContractMode
        {
            get;
            internal set;
        }
        public string TargetExchAbbr
        {
            get;
            internal set;
        }
        public string TargetCommCode
        {
            get;
            internal set;
        }
    }

    /// <summary>
    /// Native commodity root record; Pack=4 and the field order are shared with the native
    /// library. Name is UTF-8 bytes, the other texts are ANSI.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct Mdcm_CommodityRoot
    {
        /// <summary>
        /// ByValTStr fields are fixed-width inline character buffers of SizeConst bytes, and on
        /// read the text ends at the first null.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
        public string Exch;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string Abbr;
        public CommodityCategory Category;
        /// <summary>
        /// ByValArray copies all 64 bytes, including the filler after the text, which Setup trims
        /// with FixNull.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] Name;
        public double DailyLimit;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
        public string ExchangeAbbr;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
        public string HolidayAbbr;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string Currency;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
        public string TradeSessionAbbr;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
        public string PriceScaleAbbr;
        public ContractMode ContractMode;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
        public string TargetExchAbbr;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string TargetCommCode;
    }
}
