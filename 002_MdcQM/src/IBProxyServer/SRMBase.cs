/*
 * Server message base that writes the type and then the version before the subclass fields,
 * replacing the unversioned layout of SRMBaseNOV.
 */
using System;
using System.Collections.Generic;

namespace IBProxyServer
{
    public abstract class SRMBase : SRMBaseNOV
    {
        protected SRMBase(SRMessageType messageType, int version)
            : base(messageType)
        {
            this.Version = version;
        }

        public int Version { get; private set; }

        public override List<byte> SendByteArray(IBSession sess)
        {
            List<byte> ret = new List<byte>();
            // The field order is fixed: type, version, then the fields from onMakeByteArray, each
            // ending in a zero byte.
            ret.AddParameter(MessageType);
            ret.AddParameter(Version);
            onMakeByteArray(sess, ret);
            return ret;
        }

        public override string ToString()
        {
            return String.Format("MT:{1}({0}), Ver:{2}", (int)MessageType, MessageType, Version);
        }
    }
}
