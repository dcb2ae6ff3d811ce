using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Конечные биты порта
    /// </summary>
    public enum PortStopBits
    {
        /// <summary>
        /// No
        /// </summary>
        [Settings("None")]
        None = 0,

        /// <summary>
        /// One
        /// </summary>
        [Settings("One")]
        One = 1,

        /// <summary>
        /// One and a half
        /// </summary>
        [Settings("OnePointFive")]
        OnePointFive = 3,

        /// <summary>
        /// Two
        /// </summary>
        [Settings("Two")]
        Two = 2
    }
}
