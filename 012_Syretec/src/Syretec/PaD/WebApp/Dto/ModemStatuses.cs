/*
 * Byte-backed modem status values numbered from 1, so zero is no named status.
 */
namespace Syretec.PaD.WebApp.Dto
{
    public enum ModemStatuses : byte
    {
        Online = 1,
        Offline = 2,
        Disabled = 3,
        Unknown = 4
    }
}
