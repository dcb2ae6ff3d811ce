using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Syretec.Types
{
    /// <summary>
    /// Names the settings key (text) of an enum member. EnumToStr gives the key of a member, or of
    /// each set flag joined by ", "; StrToEnum reads such a text back, and also member names and numbers.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SettingsAttribute : Attribute
    {
        private const string Divider = ", ";

        public SettingsAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; }

        public static string EnumToStr(object value)
        {
            return EnumToStr(value, false);
        }

        /// <summary>
        /// The key of the value's member; a member without the attribute gives its name, and a value
        /// that is no member its number, unless onlyFromSettings asks for keys alone (then empty).
        /// </summary>
        public static string EnumToStr(object value, bool onlyFromSettings)
        {
            if (value == null) return String.Empty;

            var type = value.GetType();
            var name = Enum.GetName(type, value);
            if (name != null) return KeyOf(type, name) ?? (onlyFromSettings ? String.Empty : name);

            if (type.IsDefined(typeof(FlagsAttribute), false))
            {
                ulong bits = ToBits(value), covered = 0;
                var parts = new List<string>();
                foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    ulong flag = ToBits(field.GetValue(null));
                    if (flag == 0 || (bits & flag) != flag || (covered & flag) == flag) continue;
                    covered |= flag;
                    parts.Add(KeyOf(type, field.Name) ?? (onlyFromSettings ? null : field.Name));
                }
                if (covered == bits && !parts.Contains(null)) return String.Join(Divider, parts);
            }

            return onlyFromSettings ? String.Empty : Convert.ToString(IsSigned(type) ? (object)Convert.ToInt64(value) : Convert.ToUInt64(value));
        }

        /// <summary>
        /// Reads a text of EnumToStr back into a value of enumType; an empty text gives 0.
        /// </summary>
        public static object StrToEnum(string str, Type enumType)
        {
            ulong bits = 0;
            if (!String.IsNullOrEmpty(str))
            {
                foreach (var part in str.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0))
                {
                    var field = enumType.GetFields(BindingFlags.Public | BindingFlags.Static)
                        .FirstOrDefault(f => f.GetCustomAttribute<SettingsAttribute>()?.Key == part)
                        ?? enumType.GetField(part, BindingFlags.Public | BindingFlags.Static);
                    bits |= ToBits(field != null ? field.GetValue(null) : Enum.Parse(enumType, part));
                }
            }

            return Enum.ToObject(enumType, bits);
        }

        public static object[] GetValues(Type enumType)
        {
            return Enum.GetValues(enumType).Cast<object>().ToArray();
        }

        private static string KeyOf(Type type, string name)
        {
            return type.GetField(name).GetCustomAttribute<SettingsAttribute>()?.Key;
        }

        private static bool IsSigned(Type enumType)
        {
            var code = Type.GetTypeCode(Enum.GetUnderlyingType(enumType));
            return code == TypeCode.SByte || code == TypeCode.Int16 || code == TypeCode.Int32 || code == TypeCode.Int64;
        }

        private static ulong ToBits(object value)
        {
            return IsSigned(value.GetType()) ? unchecked((ulong)Convert.ToInt64(value)) : Convert.ToUInt64(value);
        }
    }
}
