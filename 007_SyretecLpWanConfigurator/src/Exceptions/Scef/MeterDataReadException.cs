/*
 * Meter data read error; its message is a fixed Russian prefix followed by the given text.
 */
using System;

namespace Syretec.LpWan.Configurator.Exceptions.Scef
{
    public class MeterDataReadException : Exception
    {
        public MeterDataReadException(string message)
            : base("Ошибка чтения данных счёчтика: " + message)
        {

        }
    }
}
