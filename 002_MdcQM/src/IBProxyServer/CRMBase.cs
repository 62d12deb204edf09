/*
 * Base for messages read from a client session; the versioned constructor reads the version from
 * the session and throws when it is above the supported value.
 */
using System;

namespace IBProxyServer
{
    public abstract class CRMBase
    {
        public object Tag; // 給Parent做紀錄, 沒有實質作用, 主要用來辨識CRM身份

        protected CRMBase(IBSession parent, CRMessageType messageType)
        {
            this.MessageType = messageType;
        }

        protected CRMBase(IBSession parent, CRMessageType messageType, int supportVersion)
        {
            this.MessageType = messageType;
            // The read consumes the next int from the session, so subclass constructors continue
            // from the field after it.
            this.Version = parent.ReadInt();
            if (this.Version > supportVersion)
            {
                // Example: with support 3, a received 4 throws and a received 3 passes.
                throw new IBPSException(IBPSErrorCode.MessageVersionNotSupport,
                    String.Format("{0} support less v{1} only, unknow v{2}", messageType, supportVersion, this.Version));
            }
        }

        public CRMessageType MessageType { get; private set; }
        public int Version { get; protected set; }

        public override string ToString()
        {
            return String.Format("MT:{1}({0}), Ver:{2}", (int)MessageType, MessageType, Version);
        }

        internal static bool StringsAreEqual(string a, string b)
        {
            return String.Compare(a, b, true) == 0;
        }
    }
}
