/*
 * A base exception for business rule violations, plus a subclass with a fixed message telling the
 * caller to call Connect first.
 */
using System;

namespace Syretec.LpWan.Configurator.Exceptions
{
    public class BusinessLogicException : Exception
    {
        public BusinessLogicException(string message)
            : base(message)
        {

        }
    }

    public class DeviceIsNotConnectedException : BusinessLogicException
    {
        public DeviceIsNotConnectedException()
            : base("Device is not connected. Call Connect first")
        {

        }
    }
}
