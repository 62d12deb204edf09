using System;

namespace MdcCSApi
{
    /// <summary>
    /// Thrown when a native call returns a failing Result; the message is the library's
    /// mdca_get_last_errmsg text.
    /// </summary>
    public class RuntimeErrorException : Exception
    {
        public RuntimeErrorException(Result result, string message)
            : base(message)
        {
            Result = result;
        }

        public Result Result
        {
            get;
            private set;
        }
    }
}
