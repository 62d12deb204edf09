using System;

namespace MdcCSApi
{
    /// <summary>
    /// Facts about this build of MdcCSApi.
    /// </summary>
    public static class ApiStatic
    {
        /// <summary>
        /// The native library's mdca_file_version must return exactly this text
        /// (see ApiEntry.IsVersionEqual).
        /// </summary>
        public const string MineVersion = "0.9.20.0";
    }
}
