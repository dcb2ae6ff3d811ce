namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Прозрачная команда
    /// </summary>
    public struct TransparentCommand
    {
        /// <summary>
        /// Пакет команды
        /// </summary>
        public byte[] Command;

        /// <summary>
        /// Таймаут ожидания ответов
        /// </summary>
        public Period Timeout;
    }
}
