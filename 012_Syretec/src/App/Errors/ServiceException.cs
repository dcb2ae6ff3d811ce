using System;

namespace App.Errors
{
    /// <summary>
    /// Abstract, so callers must throw a concrete subclass; the message passes unchanged to
    /// Exception.
    /// </summary>
    internal abstract class ServiceException : Exception
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ServiceException"/>.
        /// </summary>
        /// <param name="msg">Message</param>
        protected ServiceException(String msg) : base(msg)
        {
        }
    }
}
