/*
 * Groups one meter's parameters with its list of commands and its current command number.
 */
using System.Collections.Generic;

namespace Syretec.Mercury.LpWan.Client
{
    public class MeterCommands
    {
        public MeterParams MeterParams;
        public List<CommandSettings> Commands = new List<CommandSettings>();
        public byte CurrentCommandNumber;
    }
}
