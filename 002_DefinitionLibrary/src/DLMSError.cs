using System;

namespace DefinitionLibrary
{
    /// <summary>What went wrong in a DLMS exchange; ErrorOk when nothing did.</summary>
    public class DLMSError : Exception
    {
        /// <summary>
        /// ErrorOk is the first member, so a DLMSError made without arguments reports ErrorOk.
        /// </summary>
        public enum TypeError
        {
            ErrorOk,
            PortClose,
            ErrorOpenPort,
            ErrorConnectNoMeter,
            ErrorSendAndRead,
            ErrorParsePacketPacketBadCRC,
            ErrorBadKeyFrameCounter
        }

        public DLMSError()
        {
        }

        public DLMSError(TypeError typeError, string message) : base(message)
        {
            this.typeError = typeError;
        }

        /// <summary>
        /// Set only by the two-argument constructor; otherwise it stays ErrorOk.
        /// </summary>
        public TypeError typeError;
    }
}
