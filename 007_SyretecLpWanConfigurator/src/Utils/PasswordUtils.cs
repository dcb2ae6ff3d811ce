/*
 * Decodes a string of hex digit pairs into bytes, then into text using the protocol's text
 * encoding. Input with an odd length or with characters outside the pattern throws
 * ArgumentException.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.LpWan.Configurator.Utils
{
    public static class PasswordUtils
    {
        /// <summary>
        /// Only digits and uppercase A–F match, so lowercase hex is rejected. The empty string
        /// matches and decodes to empty text.
        /// </summary>
        private static readonly Regex HexDigitsRegex = new Regex(@"^(\d|[ABCDEF])*$");

        public static string HexAsString(string stringOfHex)
        {
            if (stringOfHex.Length % 2 != 0)
                throw new ArgumentException(@"String length must be even. Pairs of hex digits are expected", nameof(stringOfHex));
            
            if (!HexDigitsRegex.IsMatch(stringOfHex))
                throw new ArgumentException(@"Pairs of hex digits are expected", nameof(stringOfHex));

            var byts = new byte[stringOfHex.Length / 2];
            // Each pair becomes one byte. For example, "4142" gives the bytes 0x41 and 0x42 before
            // encoding.
            for (var i = 0; i < stringOfHex.Length; i += 2)
            {
                var s = string.Format("{0}{1}", stringOfHex[i], stringOfHex[i + 1]);
                byts[i / 2] = byte.Parse(s, NumberStyles.HexNumber);   
            }

            return ProtocolHelper.TextEncoding.GetString(byts);
        }
    }
}
