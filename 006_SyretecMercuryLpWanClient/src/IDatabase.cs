/*
 * Persists meter commands per meter. It stores meter passwords, a per-meter command id, command
 * settings by id and the command state with its send time. Every lookup is keyed by MeterParams.
 * The Get and Delete methods return a bool together with out values.
 */
using System;
using System.Collections.Generic;

namespace Syretec.Mercury.LpWan.Client
{
    public interface IDatabase
    {
        bool GetPassword(MeterParams meterParams, out string meterPassword);

        /// <summary>
        /// Reads the stored command id for a meter; SetCommandId writes it back. Together they let
        /// a caller keep per-meter command ids.
        /// </summary>
        bool GetCommandId(MeterParams meterParams, out Int32 commandId);

        void SetCommandId(MeterParams meterParams, Int32 commandId);

        void AddCommand(MeterParams meterParams, CommandSettings command);

        bool DeleteCommand(MeterParams meterParams, Int32 commandId);

        bool GetCommand(MeterParams meterParams, Int32 commandId, out CommandSettings command);

        /// <summary>
        /// Records a new CommandState together with the time the command was sent, and returns a
        /// bool.
        /// </summary>
        bool SetCommandState(MeterParams meterParams, Int32 commandId, CommandState commandState, DateTime sendTime);

        void GetMeters(out IReadOnlyList<MeterParams> meters);

        void GetCommands(MeterParams meterParams, out IReadOnlyList<CommandSettings> commands);
    }
}
