/*
 * Base application exception; its one constructor just forwards the message.
 */
using System;

namespace Syretec.PaD.Exceptions {
    class AppException : Exception {
        public AppException(string message) : base(message) {
        }
    }
}
