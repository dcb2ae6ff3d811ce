/*
 * Abstract base for not-found errors; only subclasses can create it, through the protected
 * constructor.
 */
using System;

namespace Syretec.LpWan.Configurator.Exceptions
{
    public abstract class NotFoundException : Exception
    {
        protected NotFoundException(string message)
            : base(message)
        {

        }
    }
}
