/*
 * Bundles a meter's load state reading and power limit reading into one result; both are set once
 * by the constructor and only read afterwards.
 */
namespace Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos
{
    public class MeterLoadControlDto
    {
        public MeterLoadControlDto(MeterLoadStateDto loadState, MeterPowerLimitDto powerLimit)
        {
            LoadState = loadState;
            PowerLimit = powerLimit;
        }

        public MeterLoadStateDto LoadState { get; }

        public MeterPowerLimitDto PowerLimit { get; }
    }
}
