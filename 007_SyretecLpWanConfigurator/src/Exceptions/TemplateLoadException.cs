/*
 * Wraps the inner exception of a failed configuration template load under a fixed Russian message.
 */
using System;

namespace Syretec.LpWan.Configurator.Exceptions
{
    public class TemplateLoadException : Exception
    {
        public TemplateLoadException(Exception inner)
            : base("Ошибка загрузки шаблона конфигурации", inner)
        {

        }
    }
}
