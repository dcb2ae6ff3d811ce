/*
 * Keeps at most one device at a time and shares it between callers. GetOrCreate builds it through
 * the subclass's Create on first use, under a lock, and hands back the same instance afterwards.
 * Destroy disconnects and drops it, so the next GetOrCreate builds a fresh device.
 */
using System;
using Syretec.LpWan.Configurator.Domain;
using Syretec.Mercury.LpWan.Client;
using Syretec.Types.Log;

namespace Syretec.LpWan.Configurator.Services
{
    public abstract class DeviceFactory: IDeviceFactory
    {
        protected readonly ILog Log;
        private IDevice _device;
        private readonly object _sync = new object();

        protected DeviceFactory(ILog log)
        {
            if (log == null)
                throw new ArgumentNullException(nameof(log));

            Log = log;
        }

        protected abstract IDevice Create(Connection.ParamsModel connectionParams, IClientConfigCallback clientConfigCallback);

        /// <summary>
        /// While a device exists, the connection parameters and callback passed in are ignored and
        /// the existing device is returned.
        /// </summary>
        public IDevice GetOrCreate(Connection.ParamsModel connectionParams, IClientConfigCallback clientConfigCallback)
        {
            lock (_sync)
            {
                if (_device == null)
                {           
                    _device = Create(connectionParams, clientConfigCallback);
                }
            }

            return _device;
        }

        public void Destroy()
        {
            lock (_sync)
            {
                // Calling Destroy again with no device does nothing. Disconnect runs before the
                // reference is cleared.
                if (_device != null)
                {
                    _device.Disconnect();
                    _device = null;
                }
            }
        }
    }   
}
