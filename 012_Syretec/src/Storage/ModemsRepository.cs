/*
 * Keeps modems, modem profiles, modem statuses and one settings record in memory. Each is loaded
 * from its own store through its own serializer on first access and written back in full after
 * every change. Each collection has its own lock object, and every change takes that lock, alters
 * or replaces the cached list, then rewrites the store. Loading modems loads profiles first so
 * each modem can be linked to its profile by id. Loading statuses loads modems and drops rows
 * whose modem no longer exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DtoSerialization;
using Syretec.PaD.Domain;
using Syretec.PaD.Repository;

namespace Storage
{
    class ModemsRepository : IModemsRepository
    {
        private readonly IStoreService _modemsStore;

        private readonly IDtoSerializer<List<ModemRow>> _modemRowsSerializer;

        private readonly IPathStore _modemProfilesStore;

        private readonly IStoreOperations _modemStatusesStore;

        private readonly IContentStore _modemSettingsStore;

        private readonly IDtoSerializer<List<ModemProfileRow>> _modemProfileRowsSerializer;

        private readonly IDtoSerializer<List<ModemStatusRow>> _modemStatusRowsSerializer;

        private readonly IDtoSerializer<ModemSettingsRow> _modemSettingsRowSerializer;

        /// <summary>
        /// Guards _modems and the id counter; it is also the inner lock of the Modems getter's lazy
        /// load.
        /// </summary>
        private readonly object ModemsLocker = new object();

        private List<Modem> _modems;

        private readonly object ModemProfilesLocker = new object();

        private List<ModemProfile> _modemProfiles;

        private readonly object ModemSettingsLocker = new object();

        private ModemsSettings _modemSettings;

        private readonly object ModemStatusesLocker = new object();
        private List<ModemStatus> _modemStatuses;

        /// <summary>
        /// Last modem id handed out; zero means it has not yet been seeded from the stored modems.
        /// </summary>
        private int _seed;

        /// <summary>
        /// All eight dependencies are required; a null one throws ArgumentNullException naming that
        /// parameter.
        /// </summary>
        public ModemsRepository(IStoreService modemsStore, IPathStore modemProfilesStore, IStoreOperations modemStatusesStore, IContentStore modemSettingsStore, IDtoSerializer<List<ModemRow>> modemRowsSerializer, IDtoSerializer<List<ModemProfileRow>> modemProfileRowsSerializer, IDtoSerializer<List<ModemStatusRow>> modemStatusRowsSerializer, IDtoSerializer<ModemSettingsRow> modemSettingsRowSerializer)
        {
            _modemsStore = modemsStore ?? throw new ArgumentNullException(nameof(modemsStore));
            _modemRowsSerializer = modemRowsSerializer ?? throw new ArgumentNullException(nameof(modemRowsSerializer));
            _modemProfilesStore = modemProfilesStore ?? throw new ArgumentNullException(nameof(modemProfilesStore));
            _modemStatusesStore = modemStatusesStore ?? throw new ArgumentNullException(nameof(modemStatusesStore));
            _modemSettingsStore = modemSettingsStore ?? throw new ArgumentNullException(nameof(modemSettingsStore));
            _modemProfileRowsSerializer = modemProfileRowsSerializer ?? throw new ArgumentNullException(nameof(modemProfileRowsSerializer));
            _modemStatusRowsSerializer = modemStatusRowsSerializer ?? throw new ArgumentNullException(nameof(modemStatusRowsSerializer));
            _modemSettingsRowSerializer = modemSettingsRowSerializer ?? throw new ArgumentNullException(nameof(modemSettingsRowSerializer));
        }

        public ICollection<Modem> SelectModems()
        {
            lock (ModemsLocker)
            {
                // Copies into a new list before wrapping it, so later inserts or deletes don't
                // show in the returned collection; the Modem objects themselves are the cached
                // ones.
                return Modems.ToList().AsReadOnly();
            }
        }

        public void InsertModem(Modem modem)
        {
            lock (ModemsLocker)
            {
                // The id is set before Add and WriteModems, so the written row already carries it.
                SetId(modem, NextModemId());
                Modems.Add(modem);
                WriteModems();
            }
        }

        public void UpdateModem(Modem modem)
        {
            lock (ModemsLocker)
            {
                // Persists by reserializing the whole cached list, so changes made to a Modem
                // obtained from this repository are what gets saved.
                WriteModems();
            }
        }

        public Modem FindModemById(int id)
        {
            // List.Find returns null when no modem has this id.
            return Modems.Find(m => m.Id == id);
        }

        public void DeleteModem(Modem modem)
        {
            lock (ModemsLocker)
            {
                // Matches by reference, so only the exact cached instance is removed; an instance
                // not in the cache leaves the list unchanged but still rewrites the store.
                _modems = Modems.Where(m => m != modem).ToList();
                WriteModems();
            }
        }

        public void DeleteModems(int[] ids)
        {
            lock (ModemsLocker)
            {
                // Ids with no matching modem are ignored; an empty array keeps every modem.
                _modems = Modems.Where(m => !ids.Contains(m.Id)).ToList();
                WriteModems();
            }
        }

        private void WriteModems()
        {
            // Overwrites the whole store with every cached modem; the profile is stored only as
            // ProfileId.
            _modemsStore.WriteAll(_modemRowsSerializer.Serialize(Modems.Select(m => new ModemRow()
            {
                Id = m.Id,
                Comment = m.Comment,
                Ip = m.Ip,
                MSISDN = m.MSISDN,
                MeterSerial = m.MeterSerial,
                Enabled = m.Enabled,
                ProfileId = m.ProfileId
            }).ToList()));
        }

        private int NextModemId()
        {
            // Once seeded, each call just increments the counter.
            if (_seed != 0)
            {
                Interlocked.Increment(ref _seed);
                return _seed;
            }

            // First call after start: stored ids 3, 7 and 5 give a seed of 7, so the new modem
            // gets 8; an empty store gives 1.
            _seed = Modems.Count != 0 ? Modems.Max(m => m.Id) : 0;
            Interlocked.Increment(ref _seed);
            return _seed;
        }

        public ICollection<ModemProfile> SelectModemProfiles()
        {
            // Wraps the cached list itself rather than a copy, so later changes to it show
            // through.
            return ModemProfiles.AsReadOnly();
        }

        private List<Modem> Modems
        {
            get
            {
                // Double-checked loading: the unlocked test skips the lock once loaded, and the
                // locked retest keeps two threads from both reading the store.
                if (_modems == null)
                {
                    lock (ModemsLocker)
                    {
                        if (_modems == null)
                        {
                            // A null deserialization result is treated as an empty list.
                            var r = _modemRowsSerializer.Deserialize(_modemsStore.ReadAll()) ?? new List<ModemRow>();
                            // Reading profiles here loads them first if needed; a ProfileId with
                            // no matching profile makes FirstOrDefault pass null as the modem's
                            // profile.
                            _modems = r.Select(m => SetId(new Modem(m.Ip, m.Comment, m.MSISDN, m.MeterSerial, m.Enabled,
                                    SelectModemProfiles().FirstOrDefault(p => p.Id == m.ProfileId)), m.Id)).ToList();
                        }
                    }
                }

                return _modems;
            }
        }

        private List<ModemProfile> ModemProfiles
        {
            get
            {
                if (_modemProfiles == null)
                {
                    lock (ModemProfilesLocker)
                    {
                        if (_modemProfiles == null)
                        {
                            var r = _modemProfileRowsSerializer.Deserialize(_modemProfilesStore.ReadAll()) ?? new List<ModemProfileRow>();
                            // The constructor takes no id, so the stored id is restored through
                            // SetId.
                            _modemProfiles = r.Select(m => SetId(new ModemProfile(m.Comment, m.Command1, m.Command2), m.Id)).ToList();
                        }
                    }
                }

                return _modemProfiles;
            }
        }

        private T SetId<T>(T item, int id)
        {
            // Reflection on the static type T; it fails when T has no public Id property.
            typeof(T).GetProperty("Id").SetValue(item, id);
            return item;
        }

        public ModemsSettings FindModemsSettings()
        {
            // The first call loads from the store, or falls back to default settings.
            return ModemSettings;
        }

        public void UpdateModemSettings(ModemsSettings settings)
        {
            lock (ModemSettingsLocker)
            {
                // The cached instance is replaced before writing, because WriteModemSettings reads
                // it back through ModemSettings, which then returns it without reloading.
                _modemSettings = settings;
                WriteModemSettings();
            }
        }

        private ModemsSettings ModemSettings
        {
            get
            {
                if (_modemSettings == null)
                {
                    lock (ModemSettingsLocker)
                    {
                        if (_modemSettings == null)
                        {
                            var next = _modemSettingsRowSerializer.Deserialize(_modemSettingsStore.ReadAll());
                            // With nothing stored, default-constructed settings are used; they
                            // reach the store only through UpdateModemSettings.
                            _modemSettings = next != null ? new ModemsSettings(next.ComPort, next.PeriodicityMins, next.AttemptsBeforeDisable, next.DelayBetweenAttemptsMins, next.DelayBetweenPingsSecs, next.DelayBetweenSmsSecs) : new ModemsSettings();
                        }
                    }
                }

                return _modemSettings;
            }
        }

        private void WriteModemSettings()
        {
            var r = ModemSettings;
            _modemSettingsStore.WriteAll(_modemSettingsRowSerializer.Serialize(new ModemSettingsRow()
            {
                ComPort = r.ComPort,
                PeriodicityMins = r.PeriodicityMins,
                AttemptsBeforeDisable = r.AttemptsBeforeDisable,
                DelayBetweenAttemptsMins = r.DelayBetweenAttemptsMins,
                DelayBetweenPingsSecs = r.DelayBetweenPingsSecs,
                DelayBetweenSmsSecs = r.DelayBetweenSmsSecs
            }));
        }

        public ModemStatus FindModemStatus(int modemId)
        {
            // Statuses are matched through their modem's id; returns null when none matches.
            return ModemStatuses.FirstOrDefault(ms => ms.Modem.Id == modemId);
        }

        public void UpdateModemStatus(ModemStatus status)
        {
            lock (ModemStatusesLocker)
            {
                // Rewrites every cached status, so changes made to a ModemStatus from this
                // repository are what gets saved.
                WriteModemStatuses();
            }
        }

        public void InsertModemStatus(ModemStatus status)
        {
            lock (ModemStatusesLocker)
            {
                // Appended without looking for an existing status of the same modem; with two,
                // FindModemStatus returns the earlier one.
                ModemStatuses.Add(status);
                WriteModemStatuses();
            }
        }

        private List<ModemStatus> ModemStatuses
        {
            get
            {
                if (_modemStatuses == null)
                {
                    lock (ModemStatusesLocker)
                    {
                        if (_modemStatuses == null)
                        {
                            var r = _modemStatusRowsSerializer.Deserialize(_modemStatusesStore.ReadAll()) ?? new List<ModemStatusRow>();
                            // Each row is paired with the modem of its ModemId, which may load
                            // modems and profiles first. Rows whose modem is missing are dropped
                            // here and so disappear from the store at the next write.
                            _modemStatuses = r.Select(re => new
                            {
                                StatusRow = re,
                                Modem = FindModemById(re.ModemId)
                            })
                                .Where(re => re.Modem != null)
                                .Select(re => new ModemStatus(re.Modem, re.StatusRow.FailedPings, re.StatusRow.FailedAttempts, re.StatusRow.DateLastSuccessPingUtc, re.StatusRow.DateLastFailedPingUtc, re.StatusRow.DateSms1SentUtc, re.StatusRow.DateSms2SentUtc)).ToList();
                        }
                    }
                }

                return _modemStatuses;
            }
        }

        private void WriteModemStatuses()
        {
            // Only the modem's id is stored per status, and it is resolved again on the next load.
            _modemStatusesStore.WriteAll(_modemStatusRowsSerializer.Serialize(ModemStatuses.Select(m => new ModemStatusRow()
            {
                ModemId = m.Modem.Id,
                FailedPings = m.FailedPings,
                FailedAttempts = m.FailedAttempts,
                DateLastSuccessPingUtc = m.DateLastSuccessPingUtc,
                DateLastFailedPingUtc = m.DateLastFailedPingUtc,
                DateSms1SentUtc = m.DateSms1SentUtc,
                DateSms2SentUtc = m.DateSms2SentUtc
            }).ToList()));
        }

        public void DeleteModemStatuses(int[] modemIds)
        {
            lock (ModemStatusesLocker)
            {
                // Filters by the status's modem id, so statuses of modems deleted through
                // DeleteModems can be removed with the same id array.
                _modemStatuses = ModemStatuses.Where(s => !modemIds.Contains(s.Modem.Id)).ToList();
                WriteModemStatuses();
            }
        }

        public void DeleteModemStatus(int id)
        {
            lock (ModemStatusesLocker)
            {
                // Removes every status whose modem has this id, not only the first; no match still
                // rewrites the store.
                _modemStatuses = ModemStatuses.Where(s => s.Modem.Id != id).ToList();
                WriteModemStatuses();
            }
        }
    }
}
