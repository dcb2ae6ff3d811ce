namespace Syretec.LpWan.Configurator.Services
{
    public interface IConnectionLostHandler
    {
        /// <summary>
        /// Called when the connection to the device is found lost.
        /// </summary>
        void Handle();
    }
}
