using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
   /// <summary>
    /// Параметры команды
    /// </summary>
    public struct CommandParams
    {
        /// <summary>
        /// Тип счётчика
        /// </summary>
        public MeterType MeterType;


        /// <summary>
        /// Серийный номер счётчика
        /// </summary>
        public string SerialNumber;

        
        /// <summary>
        /// Номер команды
        /// </summary>
        public byte CommandNumber;


        /// <summary>
        /// Номер пакета
        /// </summary>
        public byte PackageNumber;


        /// <summary>
        /// Ответ - Да/Нет
        /// </summary>
        public bool Response;


        /// <summary>
        /// Сжатие данных - Да/Нет
        /// </summary>
        public bool Compressed;


        /// <summary>
        /// Шифрование - Да/Нет
        /// </summary>
        public bool Encrypted;


        /// <summary>
        /// Kept in addition to Response. The two flags are independent fields.
        /// </summary>
        public bool Acknowledgment;

        /// <summary>
        /// Stored as a string, and it lives in the same struct as the Encrypted flag.
        /// </summary>
        public string PasswordEncrypt;

        /// <summary>
        /// A ushort, so the value is limited to 0 to 65535.
        /// </summary>
        public ushort MaxPackageSize;
    }
}
