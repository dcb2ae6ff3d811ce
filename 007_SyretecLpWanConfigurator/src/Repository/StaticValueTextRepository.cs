/*
 * Supplies the option lists, each entry an integer value with display text, for the configurator's
 * selection controls. Baud rate, data bits, port names and time zones are fixed literals, serial
 * port names are read from the operating system on each call, and the rest are built from enum
 * types through SettingsAttribute. Every method returns a newly built list.
 */
using System;
using System.Collections.Generic;
using Syretec.LpWan.Configurator.Domain;
using System.Linq;
using Syretec.Types;
using System.IO.Ports;
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.LpWan.Configurator.Repository
{
    public class StaticValueTextRepository : IValueTextRepository
    {
        public List<ValueText> GetPortBaudRates()
        {
            // The list holds one entry, so 9600 is the only baud rate offered.
            return new List<ValueText>
            {
                new ValueText
                {
                    Value = 9600,
                    Text = "9600 bit/s"
                }
            };
        }

        public List<ValueText> GetPortDataBits()
        {
            return new List<ValueText>()
            {
                new ValueText()
                {
                    Value = 8,
                    Text = "8 bit"
                }
            };
        }

        public List<ValueText> GetPortNames()
        {
            return new List<ValueText>()
            {
                new ValueText()
                {
                    // Internal carries 2 and External 1, so the display order differs from the
                    // value order.
                    Value = 2,
                    Text = "Internal"
                },
                new ValueText()
                {
                    Value = 1,
                    Text = "External"
                }
            };
        }

        public List<ValueText> GetTimezones()
        {
            // Value is the UTC offset in minutes, for example UTC+05:45 gives 5 × 60 + 45 = 345.
            // Anonymous objects keep the table short before Select maps each one to a ValueText.
            return new[]
                {
                    new {Value = 120, Text = "UTC+02:00 Калининград"},
                    new {Value = 180, Text = "UTC+03:00 Москва"},
                    new {Value = 240, Text = "UTC+04:00 Астрахань, Ульяновск"},
                    new {Value = 270, Text = "UTC+04:30 Кабул"},
                    new {Value = 300, Text = "UTC+05:00 Екатерингбург"},
                    new {Value = 330, Text = "UTC+05:30 Нью-Дели, Мумбаи"},
                    new {Value = 345, Text = "UTC+05:45 Катманду"},
                    new {Value = 360, Text = "UTC+06:00 Омск, Астана"},
                    new {Value = 420, Text = "UTC+07:00 Барнаул, Новосибирск"},
                    new {Value = 480, Text = "UTC+08:00 Иркутск"},
                    new {Value = 540, Text = "UTC+09:00 Чита, Якутск"},
                    new {Value = 600, Text = "UTC+10:00 Владивосток"},
                    new {Value = 660, Text = "UTC+11:00 Магадан, Сахалин"},
                    new {Value = 720, Text = "UTC+12:00 Анадырь, Петропавловск-Камчатский"},
                }
                .Select(z => new ValueText {Value = z.Value, Text = z.Text})
                .ToList()
                ;
        }

        public List<ValueText> GetComPorts()
        {
            // Names are sorted, and Value is the 1-based position after sorting, so ports COM3 and
            // COM1 yield COM1 → 1 and COM3 → 2. Values therefore shift when ports are added or
            // removed, and no ports gives an empty list.
            return SerialPort.GetPortNames().OrderBy(portName => portName).Select((value, index) => new ValueText
            {
                Value = index + 1,
                Text = value
            }).ToList();
        }

        public List<ValueText> GetPeriodTypes()
        {
            return GetFromEnum(typeof(PeriodType));
        }

        public List<ValueText> GetMeterProtocols()
        {
            return GetFromEnum(typeof(MeterProtocol));
        }

        public List<ValueText> GetPortParities()
        {
            return GetFromEnum(typeof(PortParity));
        }

        public List<ValueText> GetPortStopBits()
        {
            return GetFromEnum(typeof(PortStopBits));
        }

        public List<ValueText> GetValueTypes()
        {
            // The full name is needed because the using for System also brings System.ValueType
            // into scope.
            return GetFromEnum(typeof(Syretec.Mercury.LpWan.Protocol.ValueType));
        }

        private List<ValueText> GetFromEnum(Type enumType)
        {
            // Value is the enum member cast to int and Text is the display string
            // SettingsAttribute gives for that member, in the order GetValues returns.
            var list = SettingsAttribute.GetValues(enumType).Select(v => new ValueText
            {
                Value = (int)v,
                Text = SettingsAttribute.EnumToStr(v)
            }).ToList();

            return list;
        }
    }
}
