/*
 * Holds one command for a meter with its id, state, creation and send times, command number and
 * encoded bytes.
 */
using Syretec.Mercury.LpWan.Protocol;
using System;

namespace Syretec.Mercury.LpWan.Client
{
    public class CommandSettings
    {
        public int CommandId;
        public CommandState CommandState;
        public DateTime CreateTime;
        public DateTime SendTime;
        public CommandToMeter Command;
        /// <summary>
        /// Starts as an empty array rather than null.
        /// </summary>
        public byte[] Packages = new byte[0];
        public byte CommandNumber;

        /// <summary>
        /// Нет ответа на команду.
        /// </summary>
        public bool NoAnswer;
    }
}
