/*
 * Holds the meter number that marks device-wide records, and AsHexString, which turns a 6- or
 * 12-digit hex password back into raw text for Serialize.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Syretec.LpWan.Configurator.Domain;
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.LpWan.Configurator.Services
{
    public partial class ProtocolParamsSerializer : IProtocolParamsSerializer
    {   
        /// <summary>
        /// Records with this meter number apply to the whole device; Serialize numbers meters from
        /// 1.
        /// </summary>
        private const int CommonMeterNumber = 0;

        /// <summary>
        /// Null or whitespace input passes through unchanged. Otherwise the trimmed text must be 6
        /// or 12 hex digits, or a FormatException naming paramName is thrown. Six digits give one
        /// byte per digit ("123456" gives bytes 1..6). Twelve digits give one byte per pair
        /// ("0A0B0C0D0E0F" gives bytes 10..15). The bytes are then decoded with
        /// ProtocolHelper.TextEncoding.
        /// </summary>
        private static string AsHexString(string src, string paramName)
        {
            if (string.IsNullOrWhiteSpace(src))
                return src;

            var trimmedSrc = src.Trim();

            if (!Regex.IsMatch(trimmedSrc, @"^([A-Fa-f\d]{6}|[A-Fa-f\d]{12})$"))
                throw new FormatException("Error parsing text in HEX format. Only HEX digits allowed, 6 or 12 symbols. Input string: " + src + ", Parameter: " + paramName);

            byte[] resultBytes;

            if (Regex.IsMatch(trimmedSrc, @"^[A-Fa-f\d]{6}$"))
            {
                resultBytes = trimmedSrc.ToCharArray().Select(nd => byte.Parse($"{nd}", NumberStyles.HexNumber)).ToArray();
                return ProtocolHelper.TextEncoding.GetString(resultBytes);
            }

            var tmpList = new List<byte>();

            for (int i = 0; i < trimmedSrc.Length; i += 2)
            {
                var str = $"{trimmedSrc[i]}{trimmedSrc[i + 1]}";
                tmpList.Add(byte.Parse(str,NumberStyles.HexNumber));
            }

            return ProtocolHelper.TextEncoding.GetString(tmpList.ToArray());
        }
    }
}
