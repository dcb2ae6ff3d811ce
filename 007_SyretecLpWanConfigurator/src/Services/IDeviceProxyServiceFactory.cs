namespace Syretec.LpWan.Configurator.Services
{
    /// <summary>
    /// Create returns the concrete DeviceProxyService type rather than IDeviceProxyService.
    /// </summary>
    public interface IDeviceProxyServiceFactory
    {
        DeviceProxyService Create();
    }
}
