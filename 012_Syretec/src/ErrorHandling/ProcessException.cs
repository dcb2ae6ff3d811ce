using System;
using System.Runtime.CompilerServices;
namespace ErrorHandling
{
    internal class ProcessException : Exception
    {
        private ErrorDetails details;

        internal static ProcessException currentException;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ErrorDetails GetDetails()
        {
            return details;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetDetails(ErrorDetails value)
        {
            details = value;
        }

        /// <summary>
        /// Details are assigned only after the base constructor has set the message and inner
        /// exception; whatever is passed, null included, is what GetDetails returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProcessException(string message, ErrorDetails details, Exception innerException)
            : base(message, innerException)
        {
            Bootstrap.Bootstrapper.Touch();
            SetDetails(details);
        }

        /// <summary>
        /// This checks one static slot shared by the whole process, not one per thread, so
        /// concurrent requests see the same value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsCurrentNull()
        {
            return currentException == null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static ProcessException GetCurrent()
        {
            return currentException;
        }
    }
}
