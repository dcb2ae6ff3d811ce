/*
 * Data write error; its message is a fixed Russian prefix followed by the given text.
 */
using System;

namespace Syretec.LpWan.Configurator.Exceptions.Scef
{
    public class MeterDataWriteException : Exception
    {
        public MeterDataWriteException(string message)
            : base("Ошибка записи данных: " + message)
        {

        }
    }
}
