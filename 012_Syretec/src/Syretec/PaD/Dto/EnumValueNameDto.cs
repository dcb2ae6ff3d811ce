/*
 * Holds one enum member as plain data: its integer value, its name and the name of its enum type.
 */
using System;

namespace Syretec.PaD.Dto
{
    public class EnumValueNameDto
    {
        public Int32 Value { get; set; }

        public String Name { get; set; }

        public String EnumName { get; set; }

        public EnumValueNameDto(Int32 value, String name, String enumName)
        {
            this.Name = name;
            this.Value = value;
            this.EnumName = enumName;
        }
    }
}
