/*
 * Serializable snapshot of what is stored for one meter of a device: its id and serial plus
 * optional sections, each null when that section was not present. FileRepository keeps a list of
 * these per device in one file.
 */
namespace Syretec.LpWan.Configurator.Repository.Scef
{
    public class MeterDataDto
    {
        public MeterDataDto()
        {
        }

        /// <summary>
        /// The parameters put instants before energy, the same order as the MeterData constructor
        /// FileRepository calls.
        /// </summary>
        public MeterDataDto(int id, string serial, MeterInstantsDto instants, MeterEnergyDto energy, MeterPassportDto passport, MeterStateDto state, MeterLoadStateDto loadState, MeterPowerLimitDto powerLimit, MeterTariffScheduleDto tariffSchedule)
        {
            Id = id;
            Serial = serial;
            Instants = instants;
            Energy = energy;
            Passport = passport;
            State = state;
            LoadState = loadState;
            PowerLimit = powerLimit;
            TariffSchedule = tariffSchedule;
        }

        public int Id { get; set; }
        public string Serial { get; set; }
        public MeterInstantsDto Instants { get; set; }
        public MeterEnergyDto Energy { get; set; }
        public MeterPassportDto Passport { get; set; }
        public MeterStateDto State { get; set; }
        public MeterLoadStateDto LoadState { get; set; }
        public MeterPowerLimitDto PowerLimit { get; set; }
        public MeterTariffScheduleDto TariffSchedule { get; set; }
    }
}
