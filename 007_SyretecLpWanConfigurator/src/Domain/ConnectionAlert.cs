/*
 * An immutable alert holding a subject, type, message and optional details. Subject and message
 * must be non-blank, or an ArgumentException is thrown. The three-argument constructor leaves
 * Details null.
 */
using System;

namespace Syretec.LpWan.Configurator.Domain
{
    public class ConnectionAlert
    {
        public ConnectionAlert(string subject, ConnectionAlertType type, string message, string details)
        {
            if (string.IsNullOrWhiteSpace(subject))
                throw new ArgumentException("'subject' cannot be null or whitespace.", nameof(subject));

            if (string.IsNullOrWhiteSpace(message))
                throw new ArgumentException("'message' cannot be null or whitespace.", nameof(message));

            Subject = subject;
            Type = type;
            Message = message;
            Details = details;
        }

        public ConnectionAlert(string subject, ConnectionAlertType type, string message) : this(subject, type, message, null)
        {

        }

        /// <summary>
        /// The setters are private, so these values stay fixed after construction.
        /// </summary>
        public string Subject { get; private set; }
        public ConnectionAlertType Type { get; private set; }
        public string Message { get; private set; }
        public string Details { get; private set; }
    }
}
