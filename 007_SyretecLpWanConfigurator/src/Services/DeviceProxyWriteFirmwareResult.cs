/*
 * Holds the outcome of a firmware write through a device proxy: the base result's success flag and
 * error text, plus optional firmware receive parameters.
 */
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.LpWan.Configurator.Services
{
    public class DeviceProxyWriteFirmwareResult : DeviceProxyResult
    {
        public DeviceProxyWriteFirmwareResult(bool isOk, string errorMessage) : base(isOk, errorMessage)
        {
            
        }
        public DeviceProxyWriteFirmwareResult(bool isOk, string errorMessage, FirmwareReceiveParams @params) : this(isOk, errorMessage)
        {
            Params = @params;
        }

        /// <summary>
        /// Stays null when built with the two-argument constructor.
        /// </summary>
        public FirmwareReceiveParams Params { get; }
    }
}
