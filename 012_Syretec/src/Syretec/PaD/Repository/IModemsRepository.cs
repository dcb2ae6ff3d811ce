/*
 * Persistence contract for modems, modem profiles, one modems settings object and per-modem
 * statuses. A status is found by modem id, bulk deletes take arrays of ids, and DeleteModemStatus
 * takes a single id.
 */
using Syretec.PaD.Domain;
using System.Collections.Generic;

namespace Syretec.PaD.Repository
{
    public interface IModemsRepository
    {
        ICollection<Modem> SelectModems();
        void InsertModem(Modem modem);
        void UpdateModem(Modem modem);
        void DeleteModem(Modem modem);
        Modem FindModemById(int id);
        ICollection<ModemProfile> SelectModemProfiles();
        void DeleteModems(int[] ids);
        ModemsSettings FindModemsSettings();
        void UpdateModemSettings(ModemsSettings settings);
        ModemStatus FindModemStatus(int modemId);
        void UpdateModemStatus(ModemStatus status);
        void InsertModemStatus(ModemStatus status);
        void DeleteModemStatuses(int[] modemIds);

        void DeleteModemStatus(int id);
    }
}
