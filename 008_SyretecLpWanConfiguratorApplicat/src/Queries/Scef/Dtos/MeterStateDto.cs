/*
 * Holds a last sync time and a serial, both assignable only from inside the class.
 */
using Syretec.LpWan.Configurator.Domain;
using Syretec.LpWan.Configurator.Domain.Scef;

namespace Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos
{
    public class MeterStateDto
    {
        public int LastSyncTime { get; private set; }

        public string Serial { get; private set; }
    }
}
