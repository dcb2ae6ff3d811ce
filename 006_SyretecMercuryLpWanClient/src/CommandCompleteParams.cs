/*
 * Reports where a meter command stands. It identifies the command by id, meter and meter-sent
 * header, and is the first argument of every ICommandComplete method.
 */
using Syretec.Languages;
using Syretec.Mercury.LpWan.Protocol;
using Syretec.Types;

namespace Syretec.Mercury.LpWan.Client
{
    public struct CommandCompleteParams
    {
        /// <summary>
        /// Integer id of the same type as the ids IDatabase hands out and stores per meter.
        /// </summary>
        public int CommandId;

        public CommandState CommandState;

        public MeterParams MeterParams;

        public CommandHeaderFromMeter CommandHeader;

    }

    /// <summary>
    /// State stored through IDatabase.SetCommandState. None is 0 and is the default; the two Wait
    /// members precede Complete, and the remaining members name timeout and error outcomes.
    /// </summary>
    public enum CommandState
    {
        [Settings(nameof(None))]
        None,

        [Settings(nameof(WaitMeter))]
        WaitMeter,

        [Settings(nameof(WaitAnswer))]
        WaitAnswer,

        [Settings(nameof(Complete))]
        Complete,

        [Settings(nameof(TimeoutWaitMeter))]
        TimeoutWaitMeter,

        [Settings(nameof(TimeoutWaitAnswer))]
        TimeoutWaitAnswer,

        [Settings(nameof(ChannelError))]
        ChannelError,

        [Settings(nameof(IncorrectAnswer))]
        IncorrectAnswer,

        [Settings(nameof(MeterError))]
        MeterError,

        [Settings(nameof(Error))]
        Error,
    }
}
