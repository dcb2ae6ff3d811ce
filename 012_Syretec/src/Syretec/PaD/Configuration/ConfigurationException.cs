/*
 * Defines a configuration-specific error type carrying only a message text.
 */
using Syretec.PaD.Exceptions;

namespace Syretec.PaD.Configuration {
    internal class ConfigurationException : AppException {
        public ConfigurationException(string message) : base(message) {
        }
    }
}
