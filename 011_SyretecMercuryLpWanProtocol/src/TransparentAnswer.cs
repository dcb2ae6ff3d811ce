namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Ответ на прозрачную команду
    /// </summary>
    public struct TransparentAnswer
    {
        /// <summary>
        /// Пакет ответа
        /// </summary>
        public byte[] Answer;
    }
}
