/*
 * Exception for module firmware update failures; the message is passed through unchanged.
 */
using System;

namespace Syretec.LpWan.Configurator.Exceptions
{
    public class ModuleFirmwareUpdateException : Exception
    {
        public ModuleFirmwareUpdateException(string message) : base(message)
        {
        }
    }
}
