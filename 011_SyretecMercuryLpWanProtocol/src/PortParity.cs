using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Четность порта
    /// </summary>
    public enum PortParity
    {
        /// <summary>
        /// No
        /// </summary>
        [Settings("None")]
        None = 0,

        /// <summary>
        /// Odd
        /// </summary>
        [Settings("Odd")]
        Odd = 1,

        /// <summary>
        /// Even
        /// </summary>
        [Settings("Even")]
        Even = 2,

        /// <summary>
        /// Mark
        /// </summary>
        [Settings("Mark")]
        Mark = 3,

        /// <summary>
        /// Space
        /// </summary>
        [Settings("Space")]
        Space = 4
    }
}
