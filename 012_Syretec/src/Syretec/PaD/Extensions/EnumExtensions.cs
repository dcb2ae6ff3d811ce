/*
 * Tells whether an integer matches a declared value of an enum type by comparing it with each
 * value in turn; non-enum types throw before any scan.
 */
using System;

using Microsoft.AspNetCore.Routing;
using Serilog;

namespace Syretec.PaD.Extensions {
    internal static class EnumExtensions {
        public static bool ContainsEnumValue(this Type type, int value){
            if (!type.IsEnum)  {
                throw new ArgumentOutOfRangeException($"{nameof(type)} не пречислимый тип.");
            }

            foreach (var item in Enum.GetValues(type)){
                if ((int)item == value){
                    return true;
                }
            }

            return false;
        }
    }
}
