using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Типы приборов учета
    /// </summary>
    public enum MeterType
    {
        /// <summary>
        /// No
        /// </summary>
        [Settings("None")]
        None = 0,

        /// <summary>
        /// Mercury 200
        /// </summary>
        [Settings("Mercury 200")]
        Mercury200 = 0x01,

        /// <summary>
        /// Mercury 201
        /// </summary>
        [Settings("Mercury 201")]
        Mercury201 = 0x02,

        /// <summary>
        /// Mercury 202
        /// </summary>
        [Settings("Mercury 202")]
        Mercury202 = 0x03,

        /// <summary>
        /// Mercury 203
        /// </summary>
        [Settings("Mercury 203")]
        Mercury203 = 0x04,

        /// <summary>
        /// Mercury 206
        /// </summary>
        [Settings("Mercury 206")]
        Mercury206 = 0x05,

        /// <summary>
        /// Mercury 208
        /// </summary>
        [Settings("Mercury 208")]
        Mercury208 = 0x06,

        /// <summary>
        /// Mercury 230
        /// </summary>
        [Settings("Mercury 230")]
        Mercury230 = 0x07,

        /// <summary>
        /// Mercury 231 AM
        /// </summary>
        [Settings("Mercury 231")]
        Mercury231Am = 0x08,

        /// <summary>
        /// Mercury 234 ART
        /// </summary>
        [Settings("Mercury 234")]
        Mercury234Art = 0x09,

        /// <summary>
        /// Mercury 236
        /// </summary>
        [Settings("Mercury 236")]
        Mercury236 = 0x0A,

        /// <summary>
        /// Mercury 238
        /// </summary>
        [Settings("Mercury 238")]
        Mercury238 = 0x0B,

        /// <summary>
        /// Mercury 204
        /// </summary>
        [Settings("Mercury 204")]
        Mercury204 = 0x0C,

        /// <summary>
        /// Номер устройства М3
        /// </summary>
        [Settings("MeterNumber")]
        MeterNumber = 200,

        /// <summary>
        /// Выносной дисплей
        /// </summary>
        [Settings("MeterRemoteDisplay")]
        MeterRemoteDisplay = 201
    }
}
