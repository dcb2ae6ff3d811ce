namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Заголовок команды
    /// </summary>
    public struct CommandHeaderToMeter
    {
        /// <summary>
        /// Команда
        /// </summary>
        public CommandToMeter Command;
    }
}
