/*
 * Codes for messages sent to a meter; every member except None has the 0x80 bit set: 0x81–0x88
 * reads, 0x90–0x98 writes and 0xA0–0xA3 transparent data, TCP connect, firmware and reboot.
 * Clearing that bit gives the CommandFromMeter value with the same stem; for example, ReadConfigs
 * 0x86 becomes Configs 0x06.
 */
using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Команда
    /// </summary>
    public enum CommandToMeter
    {
        /// <summary>
        /// None is 0, the value of an unset CommandToMeter field, and alone lacks the 0x80 bit.
        /// </summary>
        [Settings("None")]
        None = 0x00,


        [Settings("ReadMeterState")]
        ReadMeterState = 0x81,


        [Settings("ReadMeterPassport")]
        ReadMeterPassport = 0x82,


        [Settings("ReadArchive")]
        ReadArchive = 0x83,


        [Settings("ReadInstants")]
        ReadInstants = 0x84,


        [Settings("ReadEvents")]
        ReadEvents = 0x85,


        [Settings("ReadConfigs")]
        ReadConfigs = 0x86,


        [Settings("ReadLcdParams")]
        ReadLcdParams = 0x87,


        [Settings("ReadTariffSchedule")]
        ReadTariffSchedule = 0x88,



        [Settings("WriteConfigs")]
        WriteConfigs = 0x90,


        [Settings("WriteTimeStart")]
        WriteTimeStart = 0x91,


        [Settings("WriteTimeEnd")]
        WriteTimeEnd = 0x92,


        [Settings("WriteLoadState")]
        WriteLoadState = 0x93,


        [Settings("WriteTariffSchedule")]
        WriteTariffSchedule = 0x94,


        [Settings("WritePushSchedule")]
        WritePushSchedule = 0x95,


        [Settings("WriteInstants")]
        WriteInstants = 0x96,


        [Settings("WriteLcdParams")]
        WriteLcdParams = 0x97,


        /// <summary>
        /// Among the non-None members, only 0x98 has no CommandFromMeter counterpart, since nothing
        /// there sits at 0x18.
        /// </summary>
        [Settings("WriteTimeBroadcast")]
        WriteTimeBroadcast = 0x98,



        /// <summary>
        /// Values jump from 0x98 to 0xA0; no member takes 0x99–0x9F.
        /// </summary>
        [Settings("SendTransparentData")]
        SendTransparentData = 0xA0,

        /// <summary>
        /// Установка открытого TCP-соединения
        /// </summary>
        [Settings("SetTcpConnect")]
        SetTcpConnect = 0xA1,

        /// <summary>
        /// Запись прошивки
        /// </summary>
        [Settings("WriteFirmware")]
        WriteFirmware = 0xA2,

        /// <summary>
        /// Перезагрузка модуля связи
        /// </summary>
        [Settings("Reboot")]
        Reboot = 0xA3
    }
}
