using System;
using Syretec.Mercury.LpWan.Protocol;
using Syretec.Types;

namespace Syretec.Mercury.LpWan.Client
{
    // параметры команды для счетчика
    public class MeterCommandParams
    {
        /// <summary>Параметры команды для счетчика</summary>
        public MeterCommandParams(byte meterNumber, MeterCommand command)
        {
            // CommandBytes stays null in this form, and callers use Command to identify the
            // request.
            MeterNumber = meterNumber;
            Command = command;
        }

        /// <summary>Параметры команды для счетчика</summary>
        public MeterCommandParams(byte meterNumber, byte[] commandBytes)
        {
            // Null and empty byte arrays are refused here, so a non-None-command instance built
            // from bytes always carries at least one byte.
            if (commandBytes == null)
            {
                throw new ArgumentNullException(nameof(commandBytes));
            }

            if (commandBytes.Length == 0)
            {
                throw new ArgumentException("empty", nameof(commandBytes));
            }

            MeterNumber = meterNumber;
            // None marks the instance as a raw-bytes command. Code that checks Command for None
            // treats it as having no predefined command.
            Command = MeterCommand.None;
            // The array is stored by reference, so changes made by the caller after construction
            // are visible through CommandBytes.
            CommandBytes = commandBytes;
        }

        /// <summary>Номер счетчика</summary>
        public byte MeterNumber { get; }

        /// <summary>команда</summary>
        public MeterCommand Command { get; }

        /// <summary>Бинарные данные команды</summary>
        public byte[] CommandBytes { get; }
    }

    // параметры команды чтения архива для счетчика
    public class MeterArchiveCommandParams : MeterCommandParams
    {
        /// <summary>Параметры команды чтения архива для счетчика</summary>
        public MeterArchiveCommandParams(byte meterNumber, DateTime startTime, DateTime endTime, byte maxCount, byte archiveNumber)
            : base(meterNumber, MeterCommand.ReadArchive)
        {
            StartTime = startTime;
            EndTime = endTime;
            // The documented 1 to 15 range is not enforced here; 0 or values above 15 are stored
            // as given.
            MaxCount = maxCount;
            ArchiveNumber = archiveNumber;
        }


        /// <summary>Время с которого нужно прочитать архив</summary>
        public DateTime StartTime { get; }

        /// <summary>Время по которое нужно прочитать архив</summary>
        public DateTime EndTime { get; }

        /// <summary>Максимальное количество И, которые считает АЕ. Диапазон допустимых значений: 0x01-0x0F (1-15).
        ///     0x0F – считать до 15 И из архива, начиная с заданной даты</summary>
        public byte MaxCount { get; }

        /// <summary>Номер архива</summary>
        public byte ArchiveNumber { get; }
    }

    // параметры команды записи для счетчика
    public abstract class MeterWriteCommandParams : MeterCommandParams
    {
        /// <summary>Параметры команды записи для счетчика</summary>
        public MeterWriteCommandParams(byte meterNumber, MeterCommand command, string writePassword)
            : base(meterNumber, command)
        {
            WritePassword = writePassword;
        }

        /// <summary>Пароль записи</summary>
        public string WritePassword { get; }
    }

    // параметры команды записи времени старта измерения
    public class MeterWriteTimeStartCommandParams : MeterWriteCommandParams
    {
        /// <summary>Параметры команды записи времени старта измерения</summary>
        public MeterWriteTimeStartCommandParams(byte meterNumber, MeterCommand command, string writePassword, WriteTimeParams @params)
            : base(meterNumber, command, writePassword)
        {
            Params = @params;
        }

        /// <summary>Параметры записи</summary>
        public WriteTimeParams Params { get; }
    }

    // параметры команды записи времени окончания измерения
    public class MeterWriteTimeEndCommandParams : MeterWriteCommandParams
    {
        /// <summary>Параметры команды записи времени окончания измерения</summary>
        public MeterWriteTimeEndCommandParams(byte meterNumber, MeterCommand command, string writePassword, DateTime time)
            : base(meterNumber, command, writePassword)
        {
            Time = time;
        }

        /// <summary>Время</summary>
        public DateTime Time { get; }
    }

    // параметры команды записи состояния нагрузки
    public class MeterWriteLoadStateCommandParams : MeterWriteCommandParams
    {
        /// <summary>Параметры команды записи состояния нагрузки</summary>
        public MeterWriteLoadStateCommandParams(byte meterNumber, MeterCommand command, string writePassword, bool loadState)
            : base(meterNumber, command, writePassword)
        {
            LoadState = loadState;
        }

        /// <summary>Состояние</summary>
        public bool LoadState { get; }
    }

    // параметры команды записи лимита мощности
    public class WritePowerLimitCommandParams : MeterWriteCommandParams
    {
        /// <summary>Параметры команды записи лимита мощности</summary>
        public WritePowerLimitCommandParams(byte meterNumber, MeterCommand command, string writePassword, ushort value, ushort? duration)
            : base(meterNumber, command, writePassword)
        {
            Value = value;
            // A null duration is kept as null; per the property's documentation it means the limit
            // has no expiry.
            Duration = duration;
        }

        /// <summary>Значение лимита</summary>
        public ushort Value { get; }

        /// <summary>Время действия лимита, мин. (если null, то бессрочно)</summary>
        public ushort? Duration { get; }
    }

    // параметры команды записи расписания тарифов
    public class WriteTariffScheduleCommandParams : MeterWriteCommandParams
    {
        /// <summary>Параметры команды записи расписания тарифов</summary>
        public WriteTariffScheduleCommandParams(byte meterNumber, MeterCommand command, string writePassword, DateTime startTime, ScheduleParams<byte> scheduleParams)
            : base(meterNumber, command, writePassword)
        {
            StartTime = startTime;
            TariffSchedule = scheduleParams;
        }

        /// <summary>Дата вступления расписания в силу</summary>
        public DateTime StartTime { get; }

        /// <summary>Расписание</summary>
        public ScheduleParams<byte> TariffSchedule { get; }
    }

    // параметры результата записи расписания тарифов
    public class WriteTariffScheduleCommandResult
    {
        /// <summary>Параметры результата записи расписания тарифов</summary>
        public WriteTariffScheduleCommandResult(DateTime startTime, WriteScheduleParams writeSchedule)
        {
            StartTime = startTime;
            WriteSchedule = writeSchedule;
        }

        /// <summary>Дата вступления расписания в силу</summary>
        public DateTime StartTime { get; }

        /// <summary>Расписание</summary>
        public WriteScheduleParams WriteSchedule { get; }
    }

    // параметры команды чтения событий для счетчика
    public class MeterEventsCommandParams : MeterCommandParams
    {
        /// <summary>Параметры команды чтения событий для счетчика</summary>
        public MeterEventsCommandParams(byte meterNumber, DateTime startTime, DateTime endTime, byte maxCount, JournalType journalType)
            : base(meterNumber, MeterCommand.ReadEvents)
        {
            StartTime = startTime;
            EndTime = endTime;
            // The 1 to 15 range in the documentation is not checked by this constructor.
            MaxCount = maxCount;
            JournalType = journalType;
        }


        /// <summary>Время с которого нужно прочитать архив</summary>
        public DateTime StartTime { get; }

        /// <summary>Время по которое нужно прочитать архив</summary>
        public DateTime EndTime { get; }

        /// <summary>Максимальное количество событий. Диапазон допустимых значений: 0x01-0x0F (1-15).
        ///     0x0F – считать до 15 событий, начиная от заданной даты</summary>
        public byte MaxCount { get; }

        /// <summary>Тип журнала событий</summary>
        public JournalType JournalType { get; }
    }
}
