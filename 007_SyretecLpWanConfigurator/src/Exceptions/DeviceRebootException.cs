/*
 * Two exceptions that put a fixed prefix before the given message, one for reboot failures and one
 * for write failures; for example, "timeout" becomes "Reboot failed: timeout".
 */
using System;

namespace Syretec.LpWan.Configurator.Exceptions
{
    public class DeviceRebootException : Exception
    {
        public DeviceRebootException(string message)
            : base("Reboot failed: " + message)
        {

        }
    }

    public class DeviceWriteParamsException : Exception
    {
        public DeviceWriteParamsException(string message)
            : base("Write operation failed: " + message)
        {

        }
    }
}
