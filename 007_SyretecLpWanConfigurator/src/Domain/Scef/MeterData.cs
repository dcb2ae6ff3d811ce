/*
 * Holds the data read for one meter: a positive Id, an optional serial and several optional data
 * sections. Each short constructor fills at most one section and leaves the rest null. All of them
 * chain to the full constructor, which is the only place the id is validated.
 */
using System;

namespace Syretec.LpWan.Configurator.Domain.Scef
{
    public class MeterData
    {
        /// <summary>
        /// Id-only form: serial and every section stay null.
        /// </summary>
        public MeterData(int id)
            : this(id, null, null, null, null, null, null, null, null)
        {

        }
        /// <summary>
        /// Because the three-argument overloads differ only in their third parameter type, passing
        /// a literal null there is ambiguous at compile time; cast it, or use the id-only form.
        /// </summary>
        public MeterData(int id, string serial, MeterInstants instants)
            : this(id, serial, instants, null, null, null, null, null, null)
        {

        }

        public MeterData(int id, string serial, MeterEnergy energy)
            : this(id, serial, null, energy, null, null, null, null, null)
        {

        }

        public MeterData(int id, string serial, MeterPassport passport)
            : this(id, serial, null, null, passport, null, null, null, null)
        {

        }

        public MeterData(int id, string serial, MeterState state)
            : this(id, serial, null, null, null, state, null, null, null)
        {

        }

        public MeterData(int id, string serial, MeterLoadState loadStateManual)
            : this(id, serial, null, null, null, null, loadStateManual, null, null)
        {

        }

        public MeterData(int id, string serial, MeterPowerLimit powerLimit)
            : this(id, serial, null, null, null, null, null, powerLimit, null)
        {

        }

        public MeterData(int id, string serial, MeterTariffSchedule tariffSchdule)
            : this(id, serial, null, null, null, null, null, null, tariffSchdule)
        {

        }

        public MeterData(
            int id,
            string serial,
            MeterInstants instants,
            MeterEnergy energy,
            MeterPassport passport,
            MeterState state,
            MeterLoadState loadStateManual,
            MeterPowerLimit powerLimit,
            MeterTariffSchedule tariffSchdule)
        {
            // Rejects zero and negative values, so an id of 0 throws ArgumentOutOfRangeException.
            // Nothing else is checked, so serial and any section may be null.
            if (id <= 0) throw new ArgumentOutOfRangeException(nameof(id), "Has to be greater then 0");

            Id = id;
            Serial = serial;
            Instants = instants;
            Energy = energy;
            Passport = passport;
            State = state;
            // The loadStateManual argument is stored in LoadState.
            LoadState = loadStateManual;
            PowerLimit = powerLimit;
            TariffSchdule = tariffSchdule;
        }

        public int Id { get; private set; }
        public string Serial { get; private set; }
        public MeterInstants Instants { get; private set; }
        public MeterEnergy Energy { get; private set; }
        public MeterPassport Passport { get; private set; }

        public MeterState State { get; private set; }

        public MeterLoadState LoadState { get; private set; }

        public MeterPowerLimit PowerLimit { get; private set; }

        public MeterTariffSchedule TariffSchdule { get; private set; }
    }
}
