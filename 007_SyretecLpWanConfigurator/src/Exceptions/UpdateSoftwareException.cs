/*
 * Exception for software update failures; the message is passed through unchanged.
 */
using System;

namespace Syretec.LpWan.Configurator.Exceptions
{
    public class UpdateSoftwareException : Exception
    {
        public UpdateSoftwareException(string message) : base(message)
        {
        }
    }
}
