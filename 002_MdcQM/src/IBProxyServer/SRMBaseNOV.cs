/*
 * Root for server messages without a version field: SendByteArray writes the type, then has the
 * subclass append its own fields to the same list. GoNext returns false unless overridden.
 */
using System;
using System.Collections.Generic;

namespace IBProxyServer
{
    public abstract class SRMBaseNOV : ISRMBase
    {
        protected SRMBaseNOV(SRMessageType messageType)
        {
            MessageType = messageType;
        }

        public SRMessageType MessageType { get; private set; }

        public virtual List<byte> SendByteArray(IBSession sess)
        {
            List<byte> ret = new List<byte>();
            ret.AddParameter(MessageType);
            onMakeByteArray(sess, ret);
            return ret;
        }

        /// <summary>
        /// Implementations append after the header and receive the session the message is sent on.
        /// </summary>
        protected abstract void onMakeByteArray(IBSession sess, List<byte> ret);

        public virtual bool GoNext()
        {
            return false;
        }

        public override string ToString()
        {
            return String.Format("MT:{1}({0})", (int)MessageType, MessageType);
        }
    }
}
