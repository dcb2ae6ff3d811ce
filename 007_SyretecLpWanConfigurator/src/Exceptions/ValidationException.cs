/*
 * Carries an IValidationResult. The key-and-message form builds a result with one entry, and the
 * message-only form uses an empty key. The exception's own message is always a generic text, so
 * the details are found only in ValidationResult.
 */
using System;
using Syretec.LpWan.Configurator.Validation;

namespace Syretec.LpWan.Configurator.Exceptions
{
    public class ValidationException : Exception
    {
        public ValidationException(IValidationResult validationResult)
            : base("Validation errors")
        {
            ValidationResult = validationResult;
        }

        public ValidationException(string key, string message)
            : base("Validation error")
        {
            ValidationResult = new ValidationResult().Add(key, message);
        }

        public ValidationException(string message)
            : this(string.Empty, message)
        {

        }

        public IValidationResult ValidationResult { get; }
    }
}
