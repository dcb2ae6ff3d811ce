/*
 * Codes identifying what a meter message carries, all below 0x80, in three bands: 0x01–0x08 data
 * replies, 0x10–0x17 write results and 0x20–0x23 transparent data and module operations. Each
 * non-None value equals the CommandToMeter code with the same name stem minus 0x80; for example,
 * ReadArchive 0x83 minus 0x80 gives Archive 0x03.
 */
using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Команда
    /// </summary>
    public enum CommandFromMeter
    {
        [Settings("None")]
        None = 0x00,


        [Settings("MeterState")]
        MeterState = 0x01,


        [Settings("MeterPassport")]
        MeterPassport = 0x02,


        [Settings("Archive")]
        Archive = 0x03,


        [Settings("Instants")]
        Instants = 0x04,


        [Settings("Events")]
        Events = 0x05,


        [Settings("Configs")]
        Configs = 0x06,


        [Settings("LcdParams")]
        LcdParams = 0x07,


        [Settings("TariffSchedule")]
        TariffSchedule = 0x08,



        /// <summary>
        /// Write results run 0x10–0x17; CommandToMeter's WriteTimeBroadcast 0x98 has no member at
        /// 0x18 here.
        /// </summary>
        [Settings("ResultWriteConfigs")]
        ResultWriteConfigs = 0x10,


        [Settings("ResultWriteTimeStart")]
        ResultWriteTimeStart = 0x11,


        [Settings("ResultWriteTimeEnd")]
        ResultWriteTimeEnd = 0x12,

        [Settings("ResultWriteLoadState")]
        ResultWriteLoadState = 0x13,


        [Settings("ResultWriteTariffSchedule")]
        ResultWriteTariffSchedule = 0x14,


        [Settings("ResultWritePushSchedule")]
        ResultWritePushSchedule = 0x15,


        [Settings("ResultWriteInstants")]
        ResultWriteInstants = 0x16,


        [Settings("ResultWriteLcdParams")]
        ResultWriteLcdParams = 0x17,



        /// <summary>
        /// 0x20 pairs with SendTransparentData 0xA0 and, unlike 0x21–0x23 after it, carries no
        /// Result prefix.
        /// </summary>
        [Settings("TransparentData")]
        TransparentData = 0x20,


        [Settings("ResultSetTcpConnect")]
        ResultSetTcpConnect = 0x21,

        /// <summary>
        /// Результат операции "Запись прошивки"
        /// </summary>
        [Settings("ResultWriteFirmware")]
        ResultWriteFirmware = 0x22,

        /// <summary>
        /// Результат операции "Перезагрузка"
        /// </summary>
        [Settings("ResultReboot")]
        ResultReboot = 0x23
    }
}
