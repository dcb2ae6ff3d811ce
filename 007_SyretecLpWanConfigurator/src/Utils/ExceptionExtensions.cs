/*
 * Follows InnerException links down to the deepest exception. It returns the argument itself when
 * there is no inner exception, and calling it on null throws NullReferenceException.
 */
using System;

namespace Syretec.LpWan.Configurator.Utils
{
    public static class ExceptionExtensions
    {
        public static Exception LastInner(this Exception ex)
        {
            var curent = ex;
            while (curent.InnerException != null)
                curent = curent.InnerException;

            return curent;
        }
    }
}
