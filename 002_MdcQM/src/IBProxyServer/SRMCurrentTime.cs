/*
 * Version-1 server message that carries the current UTC time, converted to a long by
 * IBServer.DateTimeToLong.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IBProxyServer
{
    public class SRMCurrentTime : SRMBase
    {
        public SRMCurrentTime()
            : base(SRMessageType.CurrentTime, 1)
        {
            // The time is captured when the object is built, not when it is sent, so a message
            // built earlier reports that earlier time.
            Now = IBServer.DateTimeToLong(DateTime.UtcNow);
        }

        public long Now { get; private set; }

        protected override void onMakeByteArray(IBSession sess, List<byte> ret)
        {
            ret.AddParameter(Now);
        }

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(base.ToString());
            sb.Append(", Now:");
            sb.Append(Now);
            return sb.ToString();
        }
    }
}
