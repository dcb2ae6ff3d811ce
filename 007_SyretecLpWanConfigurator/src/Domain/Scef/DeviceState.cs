/*
 * Pairs a required Device with an optional DeviceConfig. A null device throws, and the
 * one-argument constructor leaves Config null.
 */
using System;

namespace Syretec.LpWan.Configurator.Domain.Scef
{
    public class DeviceState
    {
        public DeviceState(Device device)
        {
            Device = device ?? throw new ArgumentNullException(nameof(device));
        }

        public DeviceState(Device device, DeviceConfig config)
            : this(device)
        {
            Config = config;
        }

        public Device Device { get; private set; }
        public DeviceConfig Config { get; private set; }
    }
}
