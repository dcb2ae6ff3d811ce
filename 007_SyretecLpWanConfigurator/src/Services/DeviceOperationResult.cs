/*
 * Immutable pair of a success flag and an optional message, returned by every Device operation.
 */
namespace Syretec.LpWan.Configurator.Services
{
    public class DeviceOperationResult : IDeviceOperationResult
    {
        public DeviceOperationResult(bool isOk, string message)
        {
            IsOk = isOk;
            Message = message;
        }

        public bool IsOk { get; }
        public string Message { get; }
    }
}
