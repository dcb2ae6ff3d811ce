/*
 * Decodes device replies given as hex text and builds hex date-time parameters for requests.
 * Splitter methods find the E6E700 marker, cut the payload into records and join them with "$".
 * The separationValueColumnsLoadProfil methods turn those records into "date$value…" strings,
 * which listValueProfil scales into ResultAnswerProfil objects, and metodResultEventForString
 * picks the decoder for an event record. The block splitters share the static
 * DefinitionLibrary.RemainderAnswer.remainderAnswer0702, which carries an incomplete last record
 * from one block reply to the next, so the blocks of one reading must arrive in order. Settings
 * Status, StatusPeriodBegin, StatusPeriodEnd, disableTransferWinterSummer and Deviation drive the
 * status and deviation parts of built dates.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Configuration;

namespace DecoderLibrary
{
    /// <summary>
    /// The class has no fields of its own. The only state its static methods touch is
    /// remainderAnswer0702 in DefinitionLibrary.RemainderAnswer and the application settings read
    /// through ConfigurationManager.
    /// </summary>
    public class ClassFunctionDecoder
    {
        /// <summary>
        /// Turns one hex column descriptor into "AA,BB.CC.DD.EE.FF.GG,HH", where each part is a
        /// byte value in decimal padded to two digits. The descriptor is accepted only when its
        /// first three bytes decode to 2, 4 and 18. Bytes are read at characters 8, 14 to 24 and
        /// 28. Example: byte values 3, then 0, 0, 99, 98, 1, 255, then 2 give
        /// "03,00.00.99.98.01.255,02", whose middle part has the shape of the keys
        /// metodResultEventForString compares.
        /// </summary>
        public static string obisCodColumnsProfil(string answer)
        {
            // Null or empty input returns an empty string. Nothing in this method catches, so a
            // non-empty answer too short for one of the Substring calls below throws
            // ArgumentOutOfRangeException to the caller. A full descriptor needs at least 30
            // characters.
            if (string.IsNullOrEmpty(answer))
                return String.Empty;

            // A mismatch in any of the three leading bytes returns an empty string instead of
            // throwing. Characters 6 and 7 are never read.
            if (Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(answer.Substring(0, 2))) != 2)
                return String.Empty;

            if (Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(answer.Substring(2, 2))) != 4)
                return String.Empty;

            if (Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(answer.Substring(4, 2))) != 18)
                return String.Empty;

            // First part, from the byte at characters 8–9. ToString("00") pads 3 to "03" but
            // leaves 255 as three digits.
            int resultOb_A = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(answer.Substring(8, 2)));
            int resultOb_B = 0;

            string columns = resultOb_A.ToString("00");

            // Characters 10 to 13 are skipped. The six bytes from character 14 to 25 form the
            // middle part: the first is joined with a comma, the next five with dots.
            resultOb_B = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(answer.Substring(14, 2)));
            columns = columns + "," + resultOb_B.ToString("00");

            resultOb_B = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(answer.Substring(16, 2)));
            columns = columns + "." + resultOb_B.ToString("00");

            resultOb_B = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(answer.Substring(18, 2)));
            columns = columns + "." + resultOb_B.ToString("00");

            resultOb_B = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(answer.Substring(20, 2)));
            columns = columns + "." + resultOb_B.ToString("00");

            resultOb_B = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(answer.Substring(22, 2)));
            columns = columns + "." + resultOb_B.ToString("00");

            resultOb_B = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(answer.Substring(24, 2)));
            columns = columns + "." + resultOb_B.ToString("00");

            // Characters 26–27 are skipped. The byte at 28–29 becomes the part after the second
            // comma.
            resultOb_B = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(answer.Substring(28, 2)));
            columns = columns + "," + resultOb_B.ToString("00");

            return columns;
        }

        /// <summary>
        /// Produces the same output format as obisCodColumnsProfil, but reads the descriptor eight
        /// characters earlier and does not check its leading bytes. It takes the byte at 0, six
        /// bytes from 6 to 17 and the byte at 20. A non-empty input shorter than 22 characters
        /// throws out of the method, because nothing catches here.
        /// </summary>
        public static string obisCodColumnsProfilFixedValue(string answer)
        {
            if (string.IsNullOrEmpty(answer))
                return String.Empty;

            int resultOb_A = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(answer.Substring(0, 2)));
            int resultOb_B = 0;

            string columns = resultOb_A.ToString("00");

            // Characters 2 to 5 and 18–19 are skipped, matching the skipped positions of
            // obisCodColumnsProfil shifted by eight.
            resultOb_B = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(answer.Substring(6, 2)));
            columns = columns + "," + resultOb_B.ToString("00");

            resultOb_B = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(answer.Substring(8, 2)));
            columns = columns + "." + resultOb_B.ToString("00");

            resultOb_B = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(answer.Substring(10, 2)));
            columns = columns + "." + resultOb_B.ToString("00");

            resultOb_B = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(answer.Substring(12, 2)));
            columns = columns + "." + resultOb_B.ToString("00");

            resultOb_B = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(answer.Substring(14, 2)));
            columns = columns + "." + resultOb_B.ToString("00");

            resultOb_B = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(answer.Substring(16, 2)));
            columns = columns + "." + resultOb_B.ToString("00");

            resultOb_B = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(answer.Substring(20, 2)));
            columns = columns + "," + resultOb_B.ToString("00");

            return columns;
        }

        /// <summary>
        /// Cuts a reply into records by splitting on an 8-character delimiter copied out of the
        /// reply itself, and returns them as "$"-prefixed strings. Each record is re-prefixed with
        /// only the last four characters of that delimiter; in every branch that is the value held
        /// in dayTime. Where the delimiter sits depends on whether
        /// DefinitionLibrary.BasicClass.signValueString is found, the 4-byte field after it, and
        /// the byte that follows. Any exception returns an empty string.
        /// </summary>
        public static string separationAnswer0702(string answer)
        {
            string sepAnswer = String.Empty;
            int location = 0;
            // Spaces are removed first so that every offset below counts only hex digits, two
            // characters per byte.
            answer = answer.Replace(" ", "");
            try
            {
                // The marker must be found after index 0. A reply that starts with it, or lacks
                // it, returns an empty string.
                if ((location = answer.IndexOf("E6E700")) <= 0)
                {
                    return String.Empty;
                }
                int flag = -1;
                flag = answer.IndexOf(DefinitionLibrary.BasicClass.signValueString);
                // signValueString found at index 0 is treated like a missing one and falls through
                // to the marker-relative path further down.
                if ( flag > 0)
                {
                    string beginLA = String.Empty;
                    string dayTime = String.Empty;
                    beginLA = answer.Substring(flag + 6, 2);
                    int lengthDayTime = Convert.ToInt32(answer.Substring(flag + 6, 2), 16);
                    // The 4-byte field right after the byte at flag+6 decides where the delimiter
                    // is taken from. Value 1 looks inside the data after flag+20; any other value
                    // uses flag+20 directly.
                    int flagHourSummerWinter = (int)DefinitionLibrary.BasicClass.HexToInt(answer.Substring(flag + 8, 8));

                    if (flagHourSummerWinter == 1)
                    {
                        // sData starts 20 characters after the signature, so the offsets read from
                        // sData below are relative to flag+20.
                        string sData = answer.Substring(flag + 8 + 8 + 4, answer.Length - flag - 8 - 8 - 4);
                        int u_tip = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(sData.Substring(0, 2)));
                        int u_array = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(sData.Substring(2, 2)));
                        // The byte at sData 2–3 sets the delimiter's start: 0x81 puts it at 6,
                        // 0x82 at 8, and any other value at 4. dayTime is always the delimiter's
                        // last four characters, because its offset is the delimiter's offset plus
                        // four.
                        if (u_array == 0x81)
                        {
                            int u_len1 = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(sData.Substring(4, 2)));
                            int u_len2 = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(sData.Substring(6, 2)));
                            beginLA = sData.Substring(6, 8);
                            dayTime = sData.Substring(10, 4);
                        }
                        if (u_array == 0x82)
                        {
                            int u_len1 = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(sData.Substring(4, 4)));
                            int u_len2 = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(sData.Substring(8, 2)));
                            beginLA = sData.Substring(8, 8);
                            dayTime = sData.Substring(12, 4);
                        }

                        // This is a separate test rather than an else, so exactly one of the three
                        // branches runs for any byte value.
                        if (u_array != 0x81 && u_array != 0x82)
                        {
                            int u_len2 = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(sData.Substring(2, 2)));
                            int u_len1 = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(sData.Substring(4, 2)));
                            beginLA = sData.Substring(4, 8);
                            dayTime = sData.Substring(8, 4);
                        }
                    }
                    else
                    {
                        // When the field is not 1, the delimiter is the 8 characters at flag+20,
                        // and dayTime is again its last four.
                        beginLA = answer.Substring(flag + 20, 8);
                        dayTime = answer.Substring(flag + 24, 4);
                    }
                    // Regex.Split treats beginLA as a pattern, which matches itself literally when
                    // it holds only hex digits. Because beginLA is copied from the reply, it
                    // occurs at least once. Piece 0, the text before the first occurrence, is
                    // dropped.
                    string[] separationAnswer070200061108 =
                        Regex.Split(answer, beginLA);
                    // With one occurrence, the single record runs to the end of the reply minus
                    // its last two characters. Example with delimiter AABBCCDD: "…AABBCCDD1111XY"
                    // gives "$CCDD1111".
                    if (separationAnswer070200061108.Length == 2)
                    {
          
                        sepAnswer = sepAnswer + "$" + dayTime +
                               separationAnswer070200061108[1].Substring(0,
                               separationAnswer070200061108[1].Length-2);
                        return sepAnswer;
                    }
                    else
                        if (separationAnswer070200061108.Length > 2)
                        {
                        // With several occurrences, the first record's length caps the last one,
                        // so the reply's tail is not included. Example with delimiter AABBCCDD:
                        // "…AABBCCDD1111AABBCCDD2222XY" gives "$CCDD1111$CCDD2222". A last piece
                        // shorter than the first throws in Substring, and the whole call then
                        // returns an empty string.
                        int lengthEndRecord = separationAnswer070200061108[1].Length;
                        for (int i = 1; i < separationAnswer070200061108.Length - 1; i++)
                        {
                            sepAnswer = sepAnswer + "$" + dayTime + separationAnswer070200061108[i];
                        }
                        sepAnswer = sepAnswer + "$" + dayTime +
                             separationAnswer070200061108[separationAnswer070200061108.Length - 1].Substring(0,
                             lengthEndRecord);
                        return sepAnswer;

                    }
                    return sepAnswer;

                }
                // Without signValueString, the delimiter is fixed relative to the marker. It is
                // the 8 characters at location+18, after two single-byte fields at location+14 and
                // location+16. dayTimeb is again its last four characters.
                int flagHourSummerWinter_b = Convert.ToInt32(answer.Substring(location + 6+8,2), 16);
                int flagHourSummerWinter_bb = Convert.ToInt32(answer.Substring(location + 6 + 8+2, 2), 16);
                string beginLAb = answer.Substring(location + 6 + 8 + 2+2, 8);
                string dayTimeb = answer.Substring(location + 6 + 8 + 2+2+4, 4);
                string[] separationAnswer0702 =
                  Regex.Split(answer, beginLAb);
                // Records are joined the same way as on the signValueString path: one occurrence
                // drops the reply's last two characters, and several are capped at the first
                // record's length.
                if (separationAnswer0702.Length == 2)
                {

                    sepAnswer = sepAnswer + "$" + dayTimeb +
                           separationAnswer0702[1].Substring(0,
                           separationAnswer0702[1].Length - 2);
                    return sepAnswer;
                }
                else
                    if (separationAnswer0702.Length > 2)
                    {
                        int lengthEndRecord = separationAnswer0702[1].Length;
                        for (int i = 1; i < separationAnswer0702.Length -1; i++)
                        {
                            sepAnswer = sepAnswer + "$" + dayTimeb + separationAnswer0702[i];
                        }
                        sepAnswer = sepAnswer + "$" + dayTimeb +
                            separationAnswer0702[separationAnswer0702.Length - 1].Substring(0,
                            lengthEndRecord);

                        return sepAnswer;
                    }

                return sepAnswer;
            }
            catch
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Splits a monthly block reply into records, each followed by "$", and carries an
        /// incomplete trailing record between calls in
        /// DefinitionLibrary.RemainderAnswer.remainderAnswer0702. The path is chosen by what
        /// signBlockTransferAnswer reports for the text after the marker. The exact text "one block
        /// transfer in response" takes the single-block path, text containing "NONO" returns an
        /// empty string, and anything else takes the data-entry path. Any exception returns an
        /// empty string, possibly after the shared remainder has already been changed.
        /// </summary>
        public static string separationAnswer0702Month_OLD(string answer)
        {
            string sepAnswer = String.Empty;
            int location = 0;
            answer = answer.Replace(" ", "");
            try
            {
                if ((location = answer.IndexOf("E6E700")) <= 0)
                {
                    return String.Empty;
                }
                int flag = -1;
                // fullInformAnswer is everything after the six-character marker. Both the
                // block-transfer check and the single-block path work on it.
                string fullInformAnswer = answer.Substring(location + 6, answer.Length - location - 6);
                string stringBlockTransferAnswer = DefinitionLibrary.BasicClass.signBlockTransferAnswer(fullInformAnswer);
                if (stringBlockTransferAnswer.IndexOf("NONO") >= 0)
                    flag = -1;
                else
                    flag = 1;

                // An exact match overrides the flag set just above.
                if (stringBlockTransferAnswer == "one block transfer in response")
                    flag = 3;

                if (flag == 3)
                {
                    // Single-block path: three bytes are dropped and the next byte must be 0, or
                    // an empty string is returned. The two bytes after it are read before the
                    // payload is cut.
                    fullInformAnswer = fullInformAnswer.Substring(6, fullInformAnswer.Length - 6);
                    int blockTransfer = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(fullInformAnswer.Substring(0, 2)));
                    if (blockTransfer != 0)
                        return String.Empty;
                    int blockNumber = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(fullInformAnswer.Substring(2, 2)));
                    int lenCommandHdlc = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(fullInformAnswer.Substring(4, 2)));
                    // Substring(6, Length − 12) removes three bytes from each end. A
                    // fullInformAnswer shorter than 12 characters at this point throws, and the
                    // call returns an empty string.
                    fullInformAnswer = fullInformAnswer.Substring(6, fullInformAnswer.Length - 6 - 6);
                    string beginLAT = "0209090C";
                    // Every non-empty piece, including text before the first marker, is emitted as
                    // "$" + marker + piece. On this path records lead with "$", while the
                    // data-entry path ends each one with "$". Example: "0209090C11110209090C2222"
                    // gives "$0209090C1111$0209090C2222".
                    string[] separationAnswerMonth = Regex.Split(fullInformAnswer, beginLAT);
                   // сепарируем ответы
                    foreach (String value in separationAnswerMonth)
                    {
                        if (!String.IsNullOrEmpty(value))
                            sepAnswer = sepAnswer + "$" + beginLAT + value;
                    }

                    return sepAnswer;
                }

                if (flag > 0)
                {
                    string dayTime = "";
                    // location_a points at a 4-byte field 14 characters past the marker's start.
                    // Its value, value__DataEntry, selects the first-block path (1) or the
                    // continuation path (greater than 1). Zero or a negative value returns an
                    // empty string.
                    int location_a = location + 6 + 8;
                    int value__DataEntry = (int)DefinitionLibrary.BasicClass.HexToInt(answer.Substring(location_a, 8));
                    location_a = location_a + 8;
                    if (value__DataEntry == 1)
                    {
                        // First block: the delimiter is the 8 characters at location+30, taken
                        // from the first record's own leading bytes. Any remainder left by an
                        // earlier reading is discarded.
                        location_a = location_a + 8;
                        int value__type = Convert.ToInt32(answer.Substring(location_a - 4, 2), 16);
                        dayTime = answer.Substring(location_a, 8);
                        DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = String.Empty;
                        // The split starts at the delimiter itself, so piece 0 is empty and
                        // skipped. Every other piece gets the delimiter back in front.
                        string[] separationAnswerDay = Regex.Split(answer.Substring(location_a,
                            answer.Length - location_a), dayTime);
                        List<string> list = new List<string>();
                        for (int i = 0; i < separationAnswerDay.Length; i++)
                        {
                            if (String.IsNullOrEmpty(separationAnswerDay[i]))
                                continue;

                            list.Add(dayTime + separationAnswerDay[i]);
                        }
                        // All records but the last are emitted as they are. The last one is
                        // measured against the first, with the reply's final six characters
                        // treated as not part of a record. A last record exactly six characters
                        // longer than the first is emitted truncated to the first's length.
                        if (list.Count >= 2)
                        {
                            int lengthEnd = list[0].Length;
                            for (int i = 0; i < list.Count - 1; i++)
                            {
                                sepAnswer = sepAnswer + list[i] + "$";

                            }
                            if (lengthEnd == list[list.Count - 1].Length - 6)
                            {
                                DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = String.Empty;
                                sepAnswer = sepAnswer + list[list.Count - 1].
                                Substring(0, lengthEnd) + "$";
                            }
                            // A last record shorter than that is treated as incomplete. It is
                            // stored, minus its final six characters, for the next call to
                            // prepend. Example: first record 20 characters and last piece 18 gives
                            // 12 saved characters. A last piece longer than the first plus six is
                            // neither emitted nor saved.
                            if (lengthEnd > list[list.Count - 1].Length - 6)
                            {
                                DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = list[list.Count - 1].
                                Substring(0, list[list.Count - 1].Length - 6);
                            }

                        }
                        // A single record is emitted whole, including its trailing six characters,
                        // and nothing is carried over.
                        if (list.Count == 1)
                        {
                            DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = String.Empty;
                            sepAnswer = sepAnswer + list[0] + "$";
                        }

                    }
                    // Continuation block: the text from location+26 on is taken, with the saved
                    // remainder put in front. It is split on its own first eight characters, which
                    // are the remainder's first eight whenever one was saved.
                    if (value__DataEntry > 1)
                    {
                        string begining_Answer = answer.Substring(location_a + 4,
                            answer.Length - location_a - 4);
                        begining_Answer = DefinitionLibrary.RemainderAnswer.remainderAnswer0702 + begining_Answer;
                        DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = String.Empty;

                        dayTime = begining_Answer.Substring(0, 8);
                        string[] separationAnswerDay = Regex.Split(begining_Answer, dayTime);
                        List<string> list = new List<string>();
                        for (int i = 0; i < separationAnswerDay.Length; i++)
                        {
                            if (String.IsNullOrEmpty(separationAnswerDay[i]))
                                continue;

                            list.Add(dayTime + separationAnswerDay[i]);
                        }
                        if (list.Count >= 2)
                        {
                            for (int i = 0; i < list.Count - 1; i++)
                            {
                                sepAnswer = sepAnswer + DefinitionLibrary.RemainderAnswer.remainderAnswer0702 + list[i] + "$";
                                DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = String.Empty;
                            }
                            // Unlike the first-block path, a long enough last record is emitted
                            // whole, not truncated. Example: first record 20 characters and last
                            // 26 emits all 26. A last record of 24 instead saves its first 18 as
                            // the new remainder.
                            if (list[0].Length <= list[list.Count - 1].Length - 6)
                            {
                                sepAnswer = sepAnswer + list[list.Count - 1] + "$";
                                DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = String.Empty;

                            }
                            else
                            {
                                DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = list[list.Count - 1].
                                Substring(0, list[list.Count - 1].Length - 6);
                            }

                        }
                        // A single record is emitted whole and the remainder is cleared, so
                        // nothing is carried into the next block.
                        if (list.Count == 1)
                        {
                            sepAnswer = sepAnswer + list[0] + "$";
                            DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = String.Empty;


                        }

                    }

                }

                return sepAnswer;
            }
            catch
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Uses the same paths and the same shared remainder as separationAnswer0702Month_OLD. Only
        /// the first block differs: it splits from the first 0209090C found after location+30,
        /// instead of on a delimiter copied from the reply. separationAnswerFixedValue follows the
        /// same steps with the same marker, and separationAnswer0702Day uses 0205090C.
        /// </summary>
        public static string separationAnswer0702Month(string answer)
        {
            string sepAnswer = String.Empty;
            int location = 0;
            answer = answer.Replace(" ", "");
            try
            {
                if ((location = answer.IndexOf("E6E700")) <= 0)
                {
                    return String.Empty;
                }
                int flag = -1;
                // fullInformAnswer, the text after the marker, is what signBlockTransferAnswer
                // inspects to choose between the single-block and data-entry paths.
                string fullInformAnswer = answer.Substring(location + 6, answer.Length - location - 6);
                string stringBlockTransferAnswer = DefinitionLibrary.BasicClass.signBlockTransferAnswer(fullInformAnswer);
                if (stringBlockTransferAnswer.IndexOf("NONO") >= 0)
                    flag = -1;
                else
                    flag = 1;

                if (stringBlockTransferAnswer == "one block transfer in response")
                    flag = 3;

                // The single-block path drops three bytes, requires a 0 byte, skips two more,
                // trims three bytes off the end and splits on 0209090C. It emits "$"-led records.
                if (flag == 3)
                {
                    fullInformAnswer = fullInformAnswer.Substring(6, fullInformAnswer.Length - 6);
                    int blockTransfer = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(fullInformAnswer.Substring(0, 2)));
                    if (blockTransfer != 0)
                        return String.Empty;
                    int blockNumber = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(fullInformAnswer.Substring(2, 2)));
                    int lenCommandHdlc = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(fullInformAnswer.Substring(4, 2)));
                    fullInformAnswer = fullInformAnswer.Substring(6, fullInformAnswer.Length - 6 - 6);
                    string beginLAT = "0209090C";
                    string[] separationAnswerMonth = Regex.Split(fullInformAnswer, beginLAT);
                    // сепарируем ответы
                    foreach (String value in separationAnswerMonth)
                    {
                        if (!String.IsNullOrEmpty(value))
                            sepAnswer = sepAnswer + "$" + beginLAT + value;
                    }

                    return sepAnswer;
                }

                if (flag > 0)
                {
                    string dayTime = "";
                    int location_a = location + 6 + 8;
                    // The 4-byte field at location+14 selects the path: 1 is the first block,
                    // greater than 1 is a continuation, and anything else yields an empty string.
                    int value__DataEntry = (int)DefinitionLibrary.BasicClass.HexToInt(answer.Substring(location_a, 8));
                    location_a = location_a + 8;
                    if (value__DataEntry == 1)
                    {
                       
                        // substringAnswer starts 30 characters past the marker's start, where the
                        // first block's records are searched for.
                        string substringAnswer = answer.Substring(location_a+8, answer.Length - location_a-8);
                        // If 0209090C is missing, flagPosition is −1 and the Substring below
                        // throws. The call then returns an empty string, after the shared
                        // remainder has already been cleared.
                        int flagPosition = substringAnswer.IndexOf("0209090C");
                        dayTime = "0209090C";
                        DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = String.Empty;
                        string[] separationAnswerDay = Regex.Split(substringAnswer.Substring(flagPosition, 
                             substringAnswer.Length-flagPosition), dayTime);
                        List<string> list = new List<string>();
                        for (int i = 0; i < separationAnswerDay.Length; i++)
                        {
                            if (String.IsNullOrEmpty(separationAnswerDay[i]))
                                continue;

                            list.Add(dayTime + separationAnswerDay[i]);
                        }
                        // The last record is handled as on the older path. It is emitted truncated
                        // when exactly six characters longer than the first, and saved without its
                        // final six characters when shorter than that.
                        if (list.Count >= 2)
                        {
                            int lengthEnd = list[0].Length;
                            for (int i = 0; i < list.Count - 1; i++)
                            {
                                sepAnswer = sepAnswer + list[i] + "$";

                            }
                            if (lengthEnd == list[list.Count - 1].Length - 6)
                            {
                                DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = String.Empty;
                                sepAnswer = sepAnswer + list[list.Count - 1].
                                Substring(0, lengthEnd) + "$";
                            }
                            if (lengthEnd > list[list.Count - 1].Length - 6)
                            {
                                DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = list[list.Count - 1].
                                Substring(0, list[list.Count - 1].Length - 6);
                            }

                        }
                        if (list.Count == 1)
                        {
                            DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = String.Empty;
                            sepAnswer = sepAnswer + list[0] + "$";
                        }

                    }
                    // Continuation block: the saved remainder is prepended to the text from
                    // location+26, and the result is split on its own first eight characters.
                    if (value__DataEntry > 1)
                    {
                        string begining_Answer = answer.Substring(location_a + 4,
                            answer.Length - location_a - 4);
                        begining_Answer = DefinitionLibrary.RemainderAnswer.remainderAnswer0702 + begining_Answer;
                        DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = String.Empty;

                        dayTime = begining_Answer.Substring(0, 8);
                        string[] separationAnswerDay = Regex.Split(begining_Answer, dayTime);
                        List<string> list = new List<string>();
                        for (int i = 0; i < separationAnswerDay.Length; i++)
                        {
                            if (String.IsNullOrEmpty(separationAnswerDay[i]))
                                continue;

                            list.Add(dayTime + separationAnswerDay[i]);
                        }
                        if (list.Count >= 2)
                        {
                            for (int i = 0; i < list.Count - 1; i++)
                            {
                                sepAnswer = sepAnswer + DefinitionLibrary.RemainderAnswer.remainderAnswer0702 + list[i] + "$";
                                DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = String.Empty;
                            }
                            // The last record is emitted whole if it is at least six characters
                            // longer than the first. Otherwise it becomes the remainder, minus its
                            // final six characters.
                            if (list[0].Length <= list[list.Count - 1].Length - 6)
                            {
                                sepAnswer = sepAnswer + list[list.Count - 1] + "$";
                                DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = String.Empty;

                            }
                            else
                            {
                                DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = list[list.Count - 1].
                                Substring(0, list[list.Count - 1].Length - 6);
                            }

                        }
                        if (list.Count == 1)
                        {
                            sepAnswer = sepAnswer + list[0] + "$";
                            DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = String.Empty;


                        }

                    }

                }

                return sepAnswer;
            }
            catch
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Follows the same steps as separationAnswer0702Month with the same 0209090C marker. It
        /// also uses remainderAnswer0702, so its block replies must not be interleaved with those
        /// of another block splitter.
        /// </summary>
        public static string separationAnswerFixedValue(string answer)
        {
            string sepAnswer = String.Empty;
            int location = 0;
            answer = answer.Replace(" ", "");
            try
            {
                if ((location = answer.IndexOf("E6E700")) <= 0)
                {
                    return String.Empty;
                }
                int flag = -1;
                string fullInformAnswer = answer.Substring(location + 6, answer.Length - location - 6);
                string stringBlockTransferAnswer = DefinitionLibrary.BasicClass.signBlockTransferAnswer(fullInformAnswer);
                if (stringBlockTransferAnswer.IndexOf("NONO") >= 0)
                    flag = -1;
                else
                    flag = 1;

                if (stringBlockTransferAnswer == "one block transfer in response")
                    flag = 3;

                // The single-block path splits the trimmed payload on 0209090C and emits each
                // piece as "$" + marker + piece.
                if (flag == 3)
                {
                    fullInformAnswer = fullInformAnswer.Substring(6, fullInformAnswer.Length - 6);
                    int blockTransfer = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(fullInformAnswer.Substring(0, 2)));
                    if (blockTransfer != 0)
                        return String.Empty;
                    int blockNumber = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(fullInformAnswer.Substring(2, 2)));
                    int lenCommandHdlc = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(fullInformAnswer.Substring(4, 2)));
                    fullInformAnswer = fullInformAnswer.Substring(6, fullInformAnswer.Length - 6 - 6);
                    string beginLAT = "0209090C";
                    string[] separationAnswerMonth = Regex.Split(fullInformAnswer, beginLAT);
                    // сепарируем ответы
                    foreach (String value in separationAnswerMonth)
                    {
                        if (!String.IsNullOrEmpty(value))
                            sepAnswer = sepAnswer + "$" + beginLAT + value;
                    }

                    return sepAnswer;
                }

                if (flag > 0)
                {
                    string dayTime = "";
                    int location_a = location + 6 + 8;
                    int value__DataEntry = (int)DefinitionLibrary.BasicClass.HexToInt(answer.Substring(location_a, 8));
                    location_a = location_a + 8;
                    // First block: records are split from the first 0209090C found 30 characters
                    // past the marker's start. A missing marker throws and returns an empty
                    // string.
                    if (value__DataEntry == 1)
                    {

                        // substringAnswer begins after the 4-byte data-entry field and the 8
                        // characters that follow it.
                        string substringAnswer = answer.Substring(location_a + 8, answer.Length - location_a - 8);
                        int flagPosition = substringAnswer.IndexOf("0209090C");
                        dayTime = "0209090C";
                        DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = String.Empty;
                        string[] separationAnswerDay = Regex.Split(substringAnswer.Substring(flagPosition,
                             substringAnswer.Length - flagPosition), dayTime);
                        List<string> list = new List<string>();
                        for (int i = 0; i < separationAnswerDay.Length; i++)
                        {
                            if (String.IsNullOrEmpty(separationAnswerDay[i]))
                                continue;

                            list.Add(dayTime + separationAnswerDay[i]);
                        }
                        if (list.Count >= 2)
                        {
                            int lengthEnd = list[0].Length;
                            for (int i = 0; i < list.Count - 1; i++)
                            {
                                sepAnswer = sepAnswer + list[i] + "$";

                            }
                            if (lengthEnd == list[list.Count - 1].Length - 6)
                            {
                                DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = String.Empty;
                                sepAnswer = sepAnswer + list[list.Count - 1].
                                Substring(0, lengthEnd) + "$";
                            }
                            if (lengthEnd > list[list.Count - 1].Length - 6)
                            {
                                DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = list[list.Count - 1].
                                Substring(0, list[list.Count - 1].Length - 6);
                            }

                        }
                        if (list.Count == 1)
                        {
                            DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = String.Empty;
                            sepAnswer = sepAnswer + list[0] + "$";
                        }

                    }
                    // Continuation block: the saved remainder is prepended and the text is split
                    // on its own first eight characters. A short last record becomes the new
                    // remainder.
                    if (value__DataEntry > 1)
                    {
                        string begining_Answer = answer.Substring(location_a + 4,
                            answer.Length - location_a - 4);
                        begining_Answer = DefinitionLibrary.RemainderAnswer.remainderAnswer0702 + begining_Answer;
                        DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = String.Empty;

                        dayTime = begining_Answer.Substring(0, 8);
                        string[] separationAnswerDay = Regex.Split(begining_Answer, dayTime);
                        List<string> list = new List<string>();
                        for (int i = 0; i < separationAnswerDay.Length; i++)
                        {
                            if (String.IsNullOrEmpty(separationAnswerDay[i]))
                                continue;

                            list.Add(dayTime + separationAnswerDay[i]);
                        }
                        if (list.Count >= 2)
                        {
                            for (int i = 0; i < list.Count - 1; i++)
                            {
                                sepAnswer = sepAnswer + DefinitionLibrary.RemainderAnswer.remainderAnswer0702 + list[i] + "$";
                                DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = String.Empty;
                            }
                            if (list[0].Length <= list[list.Count - 1].Length - 6)
                            {
                                sepAnswer = sepAnswer + list[list.Count - 1] + "$";
                                DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = String.Empty;

                            }
                            else
                            {
                                DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = list[list.Count - 1].
                                Substring(0, list[list.Count - 1].Length - 6);
                            }

                        }
                        if (list.Count == 1)
                        {
                            sepAnswer = sepAnswer + list[0] + "$";
                            DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = String.Empty;


                        }

                    }

                }

                return sepAnswer;
            }
            catch
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Follows the same steps as separationAnswer0702Month but with the marker 0205090C. The
        /// leading bytes of that marker, 02 and 05, are what separationValueColumnsLoadProfilDay
        /// checks. It shares remainderAnswer0702 with the monthly splitters, so day and month block
        /// sequences must not interleave.
        /// </summary>
        public static string separationAnswer0702Day(string answer)
        {
            string sepAnswer = String.Empty;
            int location = 0;
            answer = answer.Replace(" ", "");
            try
            {
                if ((location = answer.IndexOf("E6E700")) <= 0)
                {
                    return String.Empty;
                }
                int flag = -1;
                string fullInformAnswer = answer.Substring(location + 6, answer.Length - location - 6);
                string stringBlockTransferAnswer = DefinitionLibrary.BasicClass.signBlockTransferAnswer(fullInformAnswer);
                if (stringBlockTransferAnswer.IndexOf("NONO") >= 0)
                    flag = -1;
                else
                    flag = 1;

                if (stringBlockTransferAnswer == "one block transfer in response")
                    flag = 3;

                if (flag == 3)
                {
                    fullInformAnswer = fullInformAnswer.Substring(6, fullInformAnswer.Length - 6);
                    int blockTransfer = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(fullInformAnswer.Substring(0, 2)));
                    if (blockTransfer != 0)
                        return String.Empty;
                    int blockNumber = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(fullInformAnswer.Substring(2, 2)));
                    int lenCommandHdlc = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(fullInformAnswer.Substring(4, 2)));
                    fullInformAnswer = fullInformAnswer.Substring(6, fullInformAnswer.Length - 6 - 6);
                    // The single-block path splits on the daily marker, and each non-empty piece
                    // comes back as "$0205090C" + piece.
                    string beginLAT = "0205090C";
                    string[] separationAnswerDay = Regex.Split(fullInformAnswer, beginLAT);
                    // сепарируем ответы
                    foreach (String value in separationAnswerDay)
                    {
                        if (!String.IsNullOrEmpty(value))
                            sepAnswer = sepAnswer + "$" + beginLAT + value;
                    }

                    return sepAnswer;
                }

                if (flag > 0)
                {
                    string dayTime = "";
                    int location_a = location + 6 + 8;
                    int value__DataEntry = (int)DefinitionLibrary.BasicClass.HexToInt(answer.Substring(location_a, 8));
                    location_a = location_a + 8;
                    if (value__DataEntry == 1)
                    {
                        // First block: records are split from the first 0205090C found 30
                        // characters past the marker's start. A missing marker gives −1, Substring
                        // throws, and an empty string is returned.
                        string substringAnswer = answer.Substring(location_a + 8, answer.Length - location_a - 8);
                        int flagPosition = substringAnswer.IndexOf("0205090C");
                        dayTime = "0205090C";
                        DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = String.Empty;
                        string[] separationAnswerDay = Regex.Split(substringAnswer.Substring(flagPosition,
                             substringAnswer.Length - flagPosition), dayTime);
                        List<string> list = new List<string>();
                        for (int i = 0; i < separationAnswerDay.Length; i++)
                        {
                            if (String.IsNullOrEmpty(separationAnswerDay[i]))
                                continue;

                            list.Add(dayTime + separationAnswerDay[i]);
                        }
                        if (list.Count >= 2)
                        {
                            int lengthEnd = list[0].Length;
                            for (int i = 0; i < list.Count - 1; i++)
                            {
                                sepAnswer = sepAnswer + list[i] + "$";

                            }
                            if (lengthEnd == list[list.Count - 1].Length - 6)
                            {
                                DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = String.Empty;
                                sepAnswer = sepAnswer + list[list.Count - 1].
                                Substring(0, lengthEnd) + "$";
                            }
                            if (lengthEnd > list[list.Count - 1].Length - 6)
                            {
                                DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = list[list.Count - 1].
                                Substring(0, list[list.Count - 1].Length - 6);
                            }

                        }
                        if (list.Count == 1)
                        {
                            DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = String.Empty;
                            sepAnswer = sepAnswer + list[0] + "$";
                        }

                    }
                    // Continuation block: as in the monthly splitters, the remainder is prepended,
                    // the text is split on its own first eight characters, and a short last record
                    // is saved for the next call.
                    if (value__DataEntry > 1)
                    {
                        string begining_Answer = answer.Substring(location_a + 4,
                            answer.Length - location_a - 4);
                        begining_Answer = DefinitionLibrary.RemainderAnswer.remainderAnswer0702 + begining_Answer;
                        DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = String.Empty;

                        dayTime = begining_Answer.Substring(0, 8);
                        string[] separationAnswerDay = Regex.Split(begining_Answer, dayTime);
                        List<string> list = new List<string>();
                        for (int i = 0; i < separationAnswerDay.Length; i++)
                        {
                            if (String.IsNullOrEmpty(separationAnswerDay[i]))
                                continue;

                            list.Add(dayTime + separationAnswerDay[i]);
                        }
                        if (list.Count >= 2)
                        {
                            for (int i = 0; i < list.Count - 1; i++)
                            {
                                sepAnswer = sepAnswer + DefinitionLibrary.RemainderAnswer.remainderAnswer0702 + list[i] + "$";
                                DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = String.Empty;
                            }
                            // The last record is emitted whole when it is at least six characters
                            // longer than the first. Otherwise it is kept, minus six characters,
                            // as the remainder.
                            if (list[0].Length <= list[list.Count - 1].Length - 6)
                            {
                                sepAnswer = sepAnswer + list[list.Count - 1] + "$";
                                DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = String.Empty;

                            }
                            else
                            {
                                DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = list[list.Count - 1].
                                Substring(0, list[list.Count - 1].Length - 6);
                            }

                        }
                        if (list.Count == 1)
                        {
                            sepAnswer = sepAnswer + list[0] + "$";
                            DefinitionLibrary.RemainderAnswer.remainderAnswer0702 = String.Empty;


                        }

                    }

                }

                return sepAnswer;
            }
            catch
            {
                return String.Empty;
            }
        }


        /// <summary>
        /// Works like separationAnswer0702's signValueString path, but splits on a 4-character
        /// delimiter instead of 8 and puts that whole delimiter back in front of each record. There
        /// is no marker-relative path. Without the signature, or with it at index 0, the result is
        /// an empty string.
        /// </summary>
        public static string separationAnswer0702DateSeparation(string answer)
        {
            string sepAnswer = String.Empty;
            int location = 0;
            answer = answer.Replace(" ", "");
            try
            {
                if ((location = answer.IndexOf("E6E700")) <= 0)
                {
                    return String.Empty;
                }
                int flag = -1;
                // A signValueString found at index 0 fails the flag > 0 test just like a missing
                // one.
                flag = answer.IndexOf(DefinitionLibrary.BasicClass.signValueString);
                if (flag > 0)
                {
                    string beginLA = String.Empty;
                    string beginLAT = String.Empty;
                    string dayTimeFlag = String.Empty;
                    string beginLAData = String.Empty;
                    string beginLATData = String.Empty;
                    // The reads from here on need the reply to extend at least to flag+32. A
                    // shorter reply throws and returns an empty string.
                    beginLA = answer.Substring(flag + 6, 2);
                    int cHoice = Convert.ToInt32(answer.Substring(flag + 6, 2), 16);
                    int flagHourSummerWinter = (int)DefinitionLibrary.BasicClass.HexToInt(answer.Substring(flag + 8, 8));
                    beginLA = answer.Substring(flag + 8, 8);
                    int dataByte_1 = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(answer.Substring(flag + 20, 2)));
                    beginLAData = answer.Substring(flag + 16, 2);
                    int dataByte_2 = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(answer.Substring(flag + 22, 2)));
                    beginLAData = answer.Substring(flag + 18, 2);
                    int dataByte_3 = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(answer.Substring(flag + 24, 2)));
                    beginLAData = answer.Substring(flag + 20, 2);
                    int dataByte_4 = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(answer.Substring(flag + 26, 2)));
                    beginLAData = answer.Substring(flag + 22, 2);
                    beginLAT = answer.Substring(flag + 24, 8);

                    // A 4-byte field equal to 1 at flag+8 takes the delimiter from flag+28; any
                    // other value takes it from flag+24.
                    if (flagHourSummerWinter == 1)
                    {
                        beginLATData = answer.Substring(flag + 24, 8);
                        dayTimeFlag = answer.Substring(flag + 28, 4);
                    }
                    else
                    {
                        beginLATData = answer.Substring(flag + 20, 8);
                        dayTimeFlag = answer.Substring(flag + 24, 4);
                    }
                    // A 4-character delimiter can also match inside headers or values, at any
                    // character offset, and each match starts a new record. Example with delimiter
                    // CCDD: "…CCDD1111CCDD2222XY" gives "$CCDD1111$CCDD2222".
                    string[] separationAnswer070200061108 =
                        Regex.Split(answer, dayTimeFlag);
                    if (separationAnswer070200061108.Length == 2)
                    {
                        sepAnswer = sepAnswer + "$" + dayTimeFlag + 
                               separationAnswer070200061108[1].Substring(0, 
                               separationAnswer070200061108[1].Length - 2);
                        return sepAnswer;
                    }
                    else
                        if (separationAnswer070200061108.Length > 2)
                    {
                        // With several matches, the last record is cut to the first record's
                        // length. A shorter last piece throws, and the call returns an empty
                        // string.
                        int lengthEndRecord = separationAnswer070200061108[1].Length;
                        for (int i = 1; i < separationAnswer070200061108.Length - 1; i++)
                        {
                            sepAnswer = sepAnswer + "$" + dayTimeFlag + separationAnswer070200061108[i];
                        }
                        sepAnswer = sepAnswer + "$" + dayTimeFlag +
                            separationAnswer070200061108[separationAnswer070200061108.Length - 1].Substring(0,
                            lengthEndRecord);

                        return sepAnswer;
                    }

                    return sepAnswer;
                }

                return sepAnswer;
            }
            catch
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Turns "$"-joined records into "date$v1$v2$v3$v4" strings. A record must start with a
        /// byte equal to 9. Its date is the 24 characters at 4, followed by four values, each a
        /// 2-character field plus an 8-character integer, at 28, 38, 48 and 58. A record that
        /// throws, for example one shorter than 68 characters, is skipped and the loop continues.
        /// </summary>
        public static List<string> separationValueColumnsLoadProfil(string sepAnswer)
        {
            List<string> listValueDay = new List<string>();
            foreach (string value in sepAnswer.Split('$'))
            {
                try
                {
                    string dbDayTime = String.Empty;
                    if (string.IsNullOrEmpty(value))
                        continue;

                    // Records whose first byte is not 9 are skipped, not treated as an error.
                    if (Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(value.Substring(0, 2))) != 9)
                        continue;

                    // compactAnalysis08_00_00_01_00_00_255_02 returns an empty string for an
                    // invalid date, so the entry then starts with "$". listValueProfil cannot
                    // parse that date and skips the entry.
                    string dayTime = compactAnalysis08_00_00_01_00_00_255_02(value.Substring(4, 24));
                    dbDayTime = dbDayTime + dayTime;


                    string obisCodValue = String.Empty;

                    int year = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(value.Substring(28, 2)));
                    // The 8-character field is cast to int for the stored value; the 2-character
                    // field before it only has to parse.
                    obisCodValue = ((int)
                        DefinitionLibrary.BasicClass.HexToInt(value.Substring(30, 8))).ToString();
                    dbDayTime = dbDayTime + "$" + obisCodValue;

                    year = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(value.Substring(38, 2)));
                    obisCodValue = ((int)
                        DefinitionLibrary.BasicClass.HexToInt(value.Substring(40, 8))).ToString();
                    dbDayTime = dbDayTime + "$" + obisCodValue;

                    year = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(value.Substring(48, 2)));
                    obisCodValue = ((int)
                        DefinitionLibrary.BasicClass.HexToInt(value.Substring(50, 8))).ToString();
                    dbDayTime = dbDayTime + "$" + obisCodValue;

                    year = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(value.Substring(58, 2)));
                    obisCodValue = ((int)
                        DefinitionLibrary.BasicClass.HexToInt(value.Substring(60, 8))).ToString();
                    dbDayTime = dbDayTime + "$" + obisCodValue;
                    // dbDayTime always holds at least the "$" separators by this point, so every
                    // record that reaches here is added.
                    if (!String.IsNullOrEmpty(dbDayTime))
                        listValueDay.Add(dbDayTime);
                }
                catch { }
            }
            return listValueDay;
        }

        /// <summary>
        /// Converts monthly records into "date$v1…$v8" strings with eight values. Nothing here
        /// catches, so one short or malformed record throws out of the method and no list is
        /// returned. A record needs at least 104 characters after its first eight.
        /// </summary>
        public static List<string> separationValueColumnsLoadProfilMonth(string sepAnswer)
        {
            List<string> listValueMonth = new List<string>();
            foreach (string value in sepAnswer.Split('$'))
            {
                if (String.IsNullOrEmpty(value))
                    continue;
                string begining_Answer = value;
                // The marker only has to occur somewhere in the record, but the first eight
                // characters are removed as if it sat at the start.
                if (begining_Answer.IndexOf("0209090C") < 0)
                    continue;
                string dbDayTime = String.Empty;
                begining_Answer = begining_Answer.Substring(8, 
                    value.Length - 8);
                // If the character after those eight is not '0', one more character is dropped
                // before the date is read.
                if (begining_Answer.Substring(0, 1) != "0")
                    begining_Answer = begining_Answer.Substring(1, begining_Answer.Length - 1);
                // The date is the next 24 characters. Only their first 16 are used by the decoder.
                string dayTime = compactAnalysis08_00_00_01_00_00_255_02(begining_Answer.Substring(0, 24));
                dbDayTime = dbDayTime + dayTime;
              
                
                string obisCodValue = String.Empty;
                // recurasivLine is consumed 10 characters at a time: a 2-character field, then an
                // 8-character value cast to int, eight times in all.
                string recurasivLine = begining_Answer.Substring(24,
                    begining_Answer.Length-24);
                int year = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(recurasivLine.Substring(0, 2)));
                obisCodValue = ((int)
                    DefinitionLibrary.BasicClass.HexToInt(recurasivLine.Substring(2, 8))).ToString();
                dbDayTime = dbDayTime + "$" + obisCodValue;

                recurasivLine = recurasivLine.Substring(10,
                    recurasivLine.Length - 10);
                year = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(recurasivLine.Substring(0, 2)));
                obisCodValue = ((int)
                    DefinitionLibrary.BasicClass.HexToInt(recurasivLine.Substring(2, 8))).ToString();
                dbDayTime = dbDayTime + "$" + obisCodValue;

                recurasivLine = recurasivLine.Substring(10,
                    recurasivLine.Length - 10);
                year = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(recurasivLine.Substring(0, 2)));
                obisCodValue = ((int)
                    DefinitionLibrary.BasicClass.HexToInt(recurasivLine.Substring(2, 8))).ToString();
                dbDayTime = dbDayTime + "$" + obisCodValue;

                recurasivLine = recurasivLine.Substring(10,
                    recurasivLine.Length - 10);
                year = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(recurasivLine.Substring(0, 2)));
                obisCodValue = ((int)
                    DefinitionLibrary.BasicClass.HexToInt(recurasivLine.Substring(2, 8))).ToString();
                dbDayTime = dbDayTime + "$" + obisCodValue;

                recurasivLine = recurasivLine.Substring(10,
                    recurasivLine.Length - 10);
                year = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(recurasivLine.Substring(0, 2)));
                obisCodValue = ((int)
                    DefinitionLibrary.BasicClass.HexToInt(recurasivLine.Substring(2, 8))).ToString();
                dbDayTime = dbDayTime + "$" + obisCodValue;

                recurasivLine = recurasivLine.Substring(10,
                    recurasivLine.Length - 10);
                year = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(recurasivLine.Substring(0, 2)));
                obisCodValue = ((int)
                    DefinitionLibrary.BasicClass.HexToInt(recurasivLine.Substring(2, 8))).ToString();
                dbDayTime = dbDayTime + "$" + obisCodValue;

                recurasivLine = recurasivLine.Substring(10,
                    recurasivLine.Length - 10);
                year = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(recurasivLine.Substring(0, 2)));
                obisCodValue = ((int)
                    DefinitionLibrary.BasicClass.HexToInt(recurasivLine.Substring(2, 8))).ToString();
                dbDayTime = dbDayTime + "$" + obisCodValue;

                recurasivLine = recurasivLine.Substring(10,
                    recurasivLine.Length - 10);
                year = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(recurasivLine.Substring(0, 2)));
                obisCodValue = ((int)
                    DefinitionLibrary.BasicClass.HexToInt(recurasivLine.Substring(2, 8))).ToString();
                dbDayTime = dbDayTime + "$" + obisCodValue;
                if (!String.IsNullOrEmpty(dbDayTime))
                    listValueMonth.Add(dbDayTime);
            }
            return listValueMonth;
        }

        /// <summary>
        /// Converts daily records into "date$v1$v2$v3$v4" strings. A record must begin with bytes 2
        /// and 5, as those from separationAnswer0702Day do with its 0205090C marker. After those
        /// two bytes the layout matches separationValueColumnsLoadProfil: a byte equal to 9, the
        /// date at 4–27, and four values at 28, 38, 48 and 58. There is no try block, so a short
        /// record throws out of the method.
        /// </summary>
        public static List<string> separationValueColumnsLoadProfilDay(string sepAnswer)
        {
            List<string> listValueDay = new List<string>();
            foreach (string value in sepAnswer.Split('$'))
            {
                if (String.IsNullOrEmpty(value))
                    continue;
                // The first record that does not start with 2 and 5 stops the loop and returns
                // what has been collected so far. Later records are not examined.
                if (Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(value.Substring(0, 2))) != 2)
                {
                    return listValueDay;
                }
                if (Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(value.Substring(2, 2))) != 5)
                {
                    return listValueDay;
                }
                string begining_Answer = value.Substring(4,value.Length-4);
                string dbDayTime = String.Empty;
                if (String.IsNullOrEmpty(begining_Answer))
                    continue;
                // Unlike the leading-byte checks, a missing 9 only skips this record.
                if (Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(begining_Answer.Substring(0, 2))) != 9)
                    continue;
                // An invalid date gives an empty date part, which listValueProfil later fails to
                // parse and skips.
                string dayTime = compactAnalysis08_00_00_01_00_00_255_02(begining_Answer.Substring(4, 24));
                dbDayTime = dbDayTime + dayTime;


                string obisCodValue = String.Empty;
                int year = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(begining_Answer.Substring(28, 2)));
                obisCodValue = ((int)
                    DefinitionLibrary.BasicClass.HexToInt(begining_Answer.Substring(30, 8))).ToString();
                dbDayTime = dbDayTime + "$" + obisCodValue;

                year = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(begining_Answer.Substring(38, 2)));
                obisCodValue = ((int)
                    DefinitionLibrary.BasicClass.HexToInt(begining_Answer.Substring(40, 8))).ToString();
                dbDayTime = dbDayTime + "$" + obisCodValue;

                year = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(begining_Answer.Substring(48, 2)));
                obisCodValue = ((int)
                    DefinitionLibrary.BasicClass.HexToInt(begining_Answer.Substring(50, 8))).ToString();
                dbDayTime = dbDayTime + "$" + obisCodValue;

                year = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(begining_Answer.Substring(58, 2)));
                obisCodValue = ((int)
                    DefinitionLibrary.BasicClass.HexToInt(begining_Answer.Substring(60, 8))).ToString();
                dbDayTime = dbDayTime + "$" + obisCodValue;

                if (!String.IsNullOrEmpty(dbDayTime))
                    listValueDay.Add(dbDayTime);
            }
            return listValueDay;
        }

        /// <summary>
        /// Turns hex date-time text into a DateTime string. The layout is 4 characters of year,
        /// then month, day, day of week, hour, minute and second at 2 characters each. Only the
        /// first 16 characters are read, and the day of week is parsed but never compared with the
        /// date. Input shorter than 16 characters, or any field that fails to parse, returns an
        /// empty string.
        /// </summary>
        public static string compactAnalysis08_00_00_01_00_00_255_02(string answer)
        {
            // Spaces are stripped so that text copied from a spaced reply still lines up with the
            // fixed offsets.
            answer = answer.Replace(" ", "");
            try
            {
                string year_01 = answer.Substring(0, 2);
                string year_02 = answer.Substring(2, 2);
                // год      месяц  день     день недели    час  минут секунд сотые     зона НЕ ИСПОЛЬЗУЕТСЯ
                string month = answer.Substring(4, 2);
                string day =   answer.Substring(6, 2);
                string dayOfWeek = answer.Substring(8, 2);
                string hour = answer.Substring(10, 2);
                string minute = answer.Substring(12, 2);
                string second = answer.Substring(14, 2);
                // The year is parsed from all four characters together, as one two-byte value.
                int year = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(year_01+year_02));
                int month_ = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(month));
                int day_ = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(day));
                int dayOfWeek_ = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(dayOfWeek));
                int hour_ = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(hour));
                int minute_ = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(minute));
                int second_ = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(second));

                // new DateTime throws for out-of-range parts, such as month 0 or hour 24, and the
                // catch returns an empty string.
                DateTime dateTime1 = new DateTime(year,month_, day_, hour_, minute_, second_);
                // Convert.ToString formats with the current culture. listValueProfil and the event
                // decoders parse this text back, so both sides must run under the same culture.
                return Convert.ToString(dateTime1);

            }
            catch
            {
                return String.Empty;
            }
        }
        /// <summary>
        /// Builds a date-time parameter: "09 0C", the year from IntToHexLength at length 4, then
        /// month, day, day of week, hour, minute and second at length 2. It ends with "FF", "8000"
        /// and the status from statusSelectiveDateTimeBeginPeriod(dt). Any exception, including one
        /// from a missing setting, returns an empty string.
        /// </summary>
        public static string compactString090CDateTimeBeginPeriod(DateTime dt)
        {
            try
            {
                string str1 = DefinitionLibrary.
                BasicClass.IntToHexLength(dt.Year, 4);
                string month = DefinitionLibrary.
                    BasicClass.IntToHexLength(dt.Month, 2);
                string day = DefinitionLibrary.
                    BasicClass.IntToHexLength(dt.Day, 2);
                // dayOfWeek090CDateTime turns .NET's Sunday = 0 into 7, so Monday through Sunday
                // are written as 1 to 7.
                int dayOfWeek_ = dayOfWeek090CDateTime((int)dt.DayOfWeek);
                string dayOfWeek = DefinitionLibrary.
                    BasicClass.IntToHexLength(dayOfWeek_, 2);
                string hour = DefinitionLibrary.
                    BasicClass.IntToHexLength(dt.Hour, 2);
                string minute = DefinitionLibrary.
                    BasicClass.IntToHexLength(dt.Minute, 2);
                string second = DefinitionLibrary.
                    BasicClass.IntToHexLength(dt.Second, 2);
                // The space inside "09 0C" stays in the output. When IntToHexLength pads to the
                // lengths asked for and the status is two characters, twelve bytes follow "090C".
                string dateTime = "09 0C" + str1+month + day+ dayOfWeek + hour + minute +
                    second+ "FF"+"8000";
                
                // The DateTime overload of statusSelectiveDateTimeBeginPeriod reads the settings,
                // so a missing Status key ends in the catch below.
                string status = statusSelectiveDateTimeBeginPeriod(dt);
               return dateTime+status;
            }
            catch
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Uses the same layout as compactString090CDateTimeBeginPeriod, but the hundredths come
        /// from the milliseconds, and the deviation and status come from deviationArgument instead
        /// of a fixed "8000" and the DateTime overload. deviationArgument.dateTime is read before
        /// the try block, so a null argument throws instead of returning an empty string.
        /// </summary>
        public static string compactString090CDateTimeBeginEndPeriod(DefinitionLibrary.DeviationArgument deviationArgument)
        {
            DateTime dt = deviationArgument.dateTime;

            try
            {
                string str1 = DefinitionLibrary.
                BasicClass.IntToHexLength(dt.Year, 4);
                string month = DefinitionLibrary.
                    BasicClass.IntToHexLength(dt.Month, 2);
                string day = DefinitionLibrary.
                    BasicClass.IntToHexLength(dt.Day, 2);
                int dayOfWeek_ = dayOfWeek090CDateTime((int)dt.DayOfWeek);
                string dayOfWeek = DefinitionLibrary.
                    BasicClass.IntToHexLength(dayOfWeek_, 2);
                string hour = DefinitionLibrary.
                    BasicClass.IntToHexLength(dt.Hour, 2);
                string minute = DefinitionLibrary.
                    BasicClass.IntToHexLength(dt.Minute, 2);
                string second = DefinitionLibrary.
                    BasicClass.IntToHexLength(dt.Second, 2);
                // Hundredths of a second: 250 ms gives 25.
                int ms = dt.Millisecond / 10;
                string hundredths = DefinitionLibrary.
                    BasicClass.IntToHexLength(ms, 2);
                string dateTime = "09 0C" + str1 + month + day + dayOfWeek + hour + minute +
                    second + hundredths;
                // deviationSelectiveDateTime throws on a non-numeric timeZone, and the catch below
                // turns that into an empty string.
                string deviation = deviationSelectiveDateTime(deviationArgument);
                dateTime = dateTime + deviation;
                // This calls the DeviationArgument overload, which honours MANUAL settings through
                // signEndBeginPeriod.
                string status = statusSelectiveDateTimeBeginPeriod(deviationArgument);
                return dateTime + status;
            }
            catch
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Same layout as compactString090CDateTimeBeginPeriod, with hundredths "FF" and deviation
        /// "8000". Only the status source differs.
        /// </summary>
        public static string compactString090CDateTimeEndPeriod(DateTime dt)
        {
            try
            {
                string str1 = DefinitionLibrary.
                BasicClass.IntToHexLength(dt.Year, 4);
                string month = DefinitionLibrary.
                    BasicClass.IntToHexLength(dt.Month, 2);
                string day = DefinitionLibrary.
                    BasicClass.IntToHexLength(dt.Day, 2);
                int dayOfWeek_ = dayOfWeek090CDateTime((int)dt.DayOfWeek);
                string dayOfWeek = DefinitionLibrary.
                    BasicClass.IntToHexLength(dayOfWeek_, 2);
                string hour = DefinitionLibrary.
                    BasicClass.IntToHexLength(dt.Hour, 2);
                string minute = DefinitionLibrary.
                    BasicClass.IntToHexLength(dt.Minute, 2);
                string second = DefinitionLibrary.
                    BasicClass.IntToHexLength(dt.Second, 2);
                string dateTime = "09 0C" + str1 + month + day + dayOfWeek + hour + minute +
                    second+"FF"+"8000";
                // The end-period status uses the StatusPeriodEnd setting and its own window in
                // AUTO mode.
                string status = statusSelectiveDateTimeEndPeriod(dt);
                return dateTime + status;
            }
            catch
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Maps a DayOfWeek number: 0 (Sunday) becomes 7, and 1 to 6 pass through unchanged.
        /// Example: a Wednesday gives 3 and a Sunday gives 7.
        /// </summary>
        private static int dayOfWeek090CDateTime(int dayofWeek)
        {
            if (dayofWeek == 0)
                return 7;
            else
                return dayofWeek;

        }

        /// <summary>
        /// Returns the deviation as four uppercase hex digits holding the low 16 bits of an
        /// integer. Unless timeZone is "8000", timeZone is parsed as a decimal integer, and 60 is
        /// added when the selected status byte is "80". Example: timeZone "-180" with status "80"
        /// gives −120, X8 "FFFFFF88", result "FF88". timeZone "180" with nothing added gives
        /// "00B4". Convert.ToInt32 throws on non-numeric text, and nothing here catches it.
        /// </summary>
        public static string deviationSelectiveDateTime(DefinitionLibrary.DeviationArgument deviationArgument)
        {
            // в зависимвости AUTO /MANUAL
              string deviation = "8000";
              // A timeZone of "8000" is passed through unchanged before any parsing, whatever the
              // mode.
              if (deviationArgument.timeZone == "8000")
                  return "8000";
            // In MANUAL mode, signEndBeginPeriod "00" selects statusPeriodBegin and "01" selects
            // statusPeriodEnd. Any other value falls through to the disableTransferWinterSummer
            // checks.
            if (deviationArgument.status == "MANUAL")
            {
                int deviationNumber = Convert.ToInt32(deviationArgument.timeZone);
                if (deviationArgument.signEndBeginPeriod == "00")
                {    
                    if(deviationArgument.statusPeriodBegin=="80")
                       deviationNumber = deviationNumber+ 60;
                    // X8 writes eight hex digits, in two's complement for negatives. Substring(4,
                    // 4) keeps the low four.
                    deviation = deviationNumber.ToString("X8").Substring(4,4);
                    return deviation;
                }
                if (deviationArgument.signEndBeginPeriod == "01")
                {
                    if(deviationArgument.statusPeriodEnd == "80")
                       deviationNumber = deviationNumber + 60;
                    deviation = deviationNumber.ToString("X8").Substring(4,4);
                    return deviation;
                }
            }
            // With "00", timeZone is used with nothing added.
            if (deviationArgument.disableTransferWinterSummer == "00")
            {
                deviation = Convert.ToInt32(deviationArgument.timeZone)
                    .ToString("X8").Substring(4, 4);
                return deviation;
            }
            // With "01", 60 is added only when dateTime lies strictly between lastSandy(3, …) plus
            // three hours and lastSandy(10, …) plus two hours, so the two boundary instants count
            // as outside. Any other disableTransferWinterSummer value returns "8000".
            if (deviationArgument.disableTransferWinterSummer == "01")
            {
                DateTime lastSundy = DefinitionLibrary.BasicClass.lastSandy(3,
                    deviationArgument.dateTime);
                lastSundy = lastSundy.AddHours(3);
                DateTime endMartsun = DefinitionLibrary.BasicClass.lastSandy(10,
                    deviationArgument.dateTime);
                endMartsun = endMartsun.AddHours(2);

                string boolReal = "FF";
                if (deviationArgument.dateTime > lastSundy
                    && deviationArgument.dateTime < endMartsun)
                {
                    boolReal = "80";
                }
                else
                    boolReal = "00";
                int deviationNumber = Convert.ToInt32(deviationArgument.timeZone);
                if(boolReal=="80")
                    deviationNumber = deviationNumber + 60;
                deviation = deviationNumber.ToString("X8").Substring(4, 4);
            }
            return deviation;
        }
        /// <summary>
        /// Returns the status byte for a begin-period date. An empty Status setting gives "FF".
        /// Otherwise the StatusPeriodBegin setting is returned, except when Status is "AUTO" and
        /// disableTransferWinterSummer is "01". In that case a date inside the window from
        /// lastSandy(3, …) plus three hours to lastSandy(10, …) plus two hours, bounds excluded,
        /// gives "80", and a date outside gives "00".
        /// </summary>
        public static string statusSelectiveDateTimeBeginPeriod(DateTime selectiveDateTime)
        {
            string status = "FF";
            // AppSettings returns null for a missing key, so ToString throws
            // NullReferenceException. StatusPeriodBegin and disableTransferWinterSummer are read
            // only when Status is non-empty.
            string statusApp = ConfigurationManager.AppSettings["Status"].ToString();
            if (!String.IsNullOrEmpty(statusApp))
            {
                status = ConfigurationManager.AppSettings["StatusPeriodBegin"].ToString();
                string DisableTransferWinterSummer = ConfigurationManager.AppSettings["disableTransferWinterSummer"].ToString();
                // With AUTO but disableTransferWinterSummer other than "01", the configured
                // StatusPeriodBegin is returned unchanged.
                if (statusApp == "AUTO" && DisableTransferWinterSummer == "01")
                {
                    DateTime lastSundy = DefinitionLibrary.BasicClass.lastSandy(3, selectiveDateTime);
                    lastSundy = lastSundy.AddHours(3);
                    DateTime endMartsun = DefinitionLibrary.BasicClass.lastSandy(10, selectiveDateTime);
                    endMartsun = endMartsun.AddHours(2);
                    if (selectiveDateTime > lastSundy && selectiveDateTime < endMartsun)
                    {
                        return "80";
                    }
                    else
                        return "00";
                }
            }
            return status;

        }

        /// <summary>
        /// Overload for a DeviationArgument. Status "MANUAL" returns the argument's
        /// statusPeriodBegin or statusPeriodEnd, chosen by signEndBeginPeriod "00" or "01". Status
        /// "AUTO" applies the same window test to the argument's dateTime, whatever
        /// disableTransferWinterSummer says. Otherwise disableTransferWinterSummer "00" gives "FF",
        /// and anything else gives the StatusPeriodBegin setting. An empty Status gives "FF".
        /// </summary>
        public static string statusSelectiveDateTimeBeginPeriod(DefinitionLibrary.DeviationArgument deviationArgument)
        {
            string status = "FF";
            // Both Status and disableTransferWinterSummer are read before any check, so both keys
            // must exist even when Status is empty.
            string statusApp = ConfigurationManager.AppSettings["Status"].ToString();
            string DisableTransferWinterSummer = ConfigurationManager.AppSettings["disableTransferWinterSummer"].ToString();
            if (!String.IsNullOrEmpty(statusApp))
            {
                status = ConfigurationManager.AppSettings["StatusPeriodBegin"].ToString();
                // A MANUAL argument with a signEndBeginPeriod other than "00" or "01" falls
                // through to the disableTransferWinterSummer test.
                if (statusApp == "MANUAL")
                {
                    if (deviationArgument.signEndBeginPeriod == "00")
                        return deviationArgument.statusPeriodBegin;
                    if (deviationArgument.signEndBeginPeriod == "01")
                        return deviationArgument.statusPeriodEnd;

                }
                
                // The window runs from lastSandy(3, …) plus three hours to lastSandy(10, …) plus
                // two hours, both excluded.
                if (statusApp == "AUTO")
                {
                    DateTime lastSundy = DefinitionLibrary.BasicClass.lastSandy(3, deviationArgument.dateTime);
                    lastSundy = lastSundy.AddHours(3);
                    DateTime endMartsun = DefinitionLibrary.BasicClass.lastSandy(10, deviationArgument.dateTime);
                    endMartsun = endMartsun.AddHours(2);
                    if (deviationArgument.dateTime > lastSundy && deviationArgument.dateTime < endMartsun)
                    {
                        return "80";
                    }
                    else
                        return "00";
                }
                // "00" forces "FF" even though StatusPeriodBegin was already read from settings.
                if (DisableTransferWinterSummer == "00")
                {
                    return "FF";
                }
            }
            return status;

        }

        //по прототипу statusSelectiveDateTimeBeginPeriod
        public static string statusSelectiveDateTimeEndPeriod(DateTime selectiveDateTime)
        {
            // Returns the StatusPeriodEnd setting, or, when Status is "AUTO", "80" or "00" from a
            // window test. An empty Status gives "FF".
            string status = "FF";
            string statusApp = ConfigurationManager.AppSettings["Status"].ToString();
            if (!String.IsNullOrEmpty(statusApp))
            {
                status = ConfigurationManager.AppSettings["StatusPeriodEnd"].ToString();
                if (statusApp == "AUTO")
                {
                    DateTime lastSundy = DefinitionLibrary.BasicClass.lastSandy(3, selectiveDateTime);
                    // This window opens at lastSandy(3, …) plus two hours, one hour earlier than
                    // in the begin-period overloads, and closes at lastSandy(10, …) plus two
                    // hours. disableTransferWinterSummer is not consulted.
                    lastSundy = lastSundy.AddHours(2);
                    DateTime endMartsun = DefinitionLibrary.BasicClass.lastSandy(10, selectiveDateTime);
                    endMartsun = endMartsun.AddHours(2);
                    if (selectiveDateTime > lastSundy && selectiveDateTime < endMartsun)
                    {
                        return "80";
                    }
                    else
                        return "00";
                }
            }
            return status;

        }

        /// <summary>
        /// Returns every piece of the reply after the first "0202", with the delimiter removed. The
        /// split runs over the whole reply, headers included. The header fields read above are only
        /// parsed, and a non-hex character in them throws and returns an empty list.
        /// </summary>
        public static List<string> seprationListValueObisKod(string answer)
        {
            List<string> spisokAnswer = new List<string>();
            int location = 0;
            answer = answer.Replace(" ", "");
            try
            {
                // The marker must occur after index 0, or the empty list is returned.
                if ((location = answer.IndexOf("E6E700")) <= 0)
                {
                    return spisokAnswer;
                }
                int flag = location + 6 + 8;
                if (flag > 0)
                {
                    // flag is 14 characters past the marker's start. These header reads require
                    // the reply to reach at least flag+8.
                    int u_Choice = Convert.ToInt32(answer.Substring(flag, 2), 16);
                    string time = answer.Substring(flag + 2, 2);
                    int length = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(answer.Substring(flag + 2, 2)));
                    int u_obis = Convert.ToInt32(answer.Substring(flag + 4, 2), 16);
                    int cLass = Convert.ToInt32(answer.Substring(flag + 6, 2), 16);

                    string answerMain = answer.Substring(flag + 8, answer.Length-flag-8);
                    string beginCheckAnswer = "0202";
                    // The split ignores byte boundaries, so a "0202" straddling two bytes, as in
                    // "A02020", also starts a new piece. Example: "…E6E700…0202AA0202BB" gives
                    // ["AA", "BB"] when nothing before the first "0202" contains another one.
                    string[] separationAnswer = Regex.Split(answer, beginCheckAnswer);
                    if (separationAnswer.Length >= 2)
                    {
                        // берем спепнний отбрасываем
                        for (int inI = 1; inI < separationAnswer.Length ; inI++)
                        {
                            spisokAnswer.Add(separationAnswer[inI]);
                        }
                    }
                    return spisokAnswer;
                    
                }

                return spisokAnswer;
            }
            catch
            {
                return spisokAnswer;
            }
        }


        /// <summary>
        /// Returns the pieces after the first "0202", as seprationListValueObisKod does. A reply
        /// missing the marker, or with it at index 0, returns an empty list.
        /// </summary>
        public static List<string> seprationListValue(string answer)
        {
            List<string> spisokAnswer = new List<string>();
            int location = 0;
            answer = answer.Replace(" ", "");
            try
            {
                if ((location = answer.IndexOf("E6E700")) <= 0)
                {
                    return spisokAnswer;
                }
                int flag = location + 6 + 2;
                string scFlag = String.Empty;
                // scFlag begins 14 characters past the marker's start. Four single bytes are
                // consumed from it, so fewer than eight characters there throw and return an empty
                // list.
                scFlag= answer.Substring(location + 8 + 6, answer.Length - location - 8 - 6);
                if (flag > 0)
                {
                    int length = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(scFlag.Substring(0, 2))); scFlag = scFlag.Substring(2, scFlag.Length - 2);
                    int u_obis = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(scFlag.Substring(0, 2))); scFlag = scFlag.Substring(2, scFlag.Length - 2);
                    int cLass = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(scFlag.Substring(0, 2))); scFlag = scFlag.Substring(2, scFlag.Length - 2);
                    int index = Convert.ToInt32(DefinitionLibrary.BasicClass.HexToInt(scFlag.Substring(0, 2))); scFlag = scFlag.Substring(2, scFlag.Length - 2);

                    string beginCheckAnswer = "0202";
                    // The split runs over the whole reply, header included, and piece 0 is
                    // dropped. A reply without "0202" gives one piece and an empty list.
                    string[] separationAnswer = Regex.Split(answer, beginCheckAnswer);
                    if (separationAnswer.Length >= 2)
                    {
                        // берем спепнний отбрасываем
                        for (int inI = 1; inI < separationAnswer.Length; inI++)
                        {
                            spisokAnswer.Add(separationAnswer[inI]);
                        }
                    }
                    return spisokAnswer;

                }
          

                return spisokAnswer;
            }
            catch
            {
                return spisokAnswer;
            }
        }

        /// <summary>
        /// Turns "date$v1$…" strings into ResultAnswerProfil objects. Each value is multiplied by
        /// the listMultiple entry at the same index as its field, so listMultiple[0] is never used
        /// as a factor. Example: "d$100$200" with listMultiple [1, 0.5, 2] gives param1 50 and
        /// param2 400. Only fields 1 to 8 are stored; fields beyond the eighth value are ignored.
        /// </summary>
        public static List<DefinitionLibrary.ResultAnswerProfil>
            listValueProfil(
        List<string> listRecordProfil, List<double> listMultiple)
        {
            List<DefinitionLibrary.ResultAnswerProfil> listResultAnswerProfil =
                new List<DefinitionLibrary.ResultAnswerProfil>();
            try
            {
                foreach (string value in listRecordProfil)
                {
                    string[] f = value.Split('$');
                    // A record with more fields than listMultiple has entries is skipped, so
                    // listMultiple[i] is never indexed out of range.
                    if (listMultiple.Count < f.Length)
                    {
                        continue;
                    }

                    DefinitionLibrary.ResultAnswerProfil resultAnswerProfil =
                            new DefinitionLibrary.ResultAnswerProfil();
                    // A record whose date does not parse is skipped, and the records after it
                    // are still converted.
                    if (!DateTime.TryParse(f[0], out resultAnswerProfil.commitTime))
                        continue;
                    // Any record whose parsed year is 2000 is dropped.
                    if (resultAnswerProfil.commitTime.Year == 2000)
                        continue;
                    for (int i = 1; i < f.Length; i++)
                    {
                        if (i == 1)
                            resultAnswerProfil.param1 = Convert.ToDouble(f[i]) * listMultiple[i];
                        if (i == 2)
                            resultAnswerProfil.param2 = Convert.ToDouble(f[i]) * listMultiple[i];
                        if (i == 3)
                            resultAnswerProfil.param3 = Convert.ToDouble(f[i]) * listMultiple[i];
                        if (i == 4)
                            resultAnswerProfil.param4 = Convert.ToDouble(f[i]) * listMultiple[i];
                        if (i == 5)
                            resultAnswerProfil.param5 = Convert.ToDouble(f[i]) * listMultiple[i];
                        if (i == 6)
                            resultAnswerProfil.param6 = Convert.ToDouble(f[i]) * listMultiple[i];
                        if (i == 7)
                            resultAnswerProfil.param7 = Convert.ToDouble(f[i]) * listMultiple[i];
                        if (i == 8)
                            resultAnswerProfil.param8 = Convert.ToDouble(f[i]) * listMultiple[i];
                    }
                    
                    listResultAnswerProfil.Add(
                                resultAnswerProfil);

                }
                return listResultAnswerProfil;
            }
            catch
            {
                return listResultAnswerProfil;
            }
        }
      
        /// <summary>
        /// Decodes an event record whose class byte is named by
        /// ClassDefinitionToDecoder.nameCodEventVoltage. The record must start with "090C" or
        /// contain it, and run at least 64 characters from there; 64 is where the last field read,
        /// 8 characters at 56, ends. Otherwise the result is null. The fields are the date at 4–19,
        /// the class byte at 30, 4 characters at 34 and at 40, 8 at 46, and 8 at 56 passed to
        /// periodOfIntegration.
        /// </summary>
        public static DefinitionLibrary.ResultEvent resultEventStringData(string date)
        {
            string sB = String.Empty;
            // date.Substring(0, 4) runs outside the try block, so a null date or one shorter than
            // four characters throws instead of returning null.
            if (date.Substring(0, 4) == "090C" && date.Length >= 64)
            {
                sB = date;
            }
            else
            {
                int location = -1;
                location = date.IndexOf("090C");
                if (location >= 0)
                {
                    sB = date.Substring(location, date.Length - location);
                }
                // Without "090C", sB stays empty and this returns null.
                if (sB.Length < 64)
                    return null;
            }
            
            try
            {
                DefinitionLibrary.ResultEvent reStringData = DefinitionLibrary.ResultEvent.createResultEvent();
                string firsTime = sB.Substring(4, 16);
                // compactAnalysis08_00_00_01_00_00_255_02 returns an empty string for a bad date.
                // Convert.ToDateTime rejects that, so the catch returns null.
                reStringData.commitTime = Convert.ToDateTime(
                    compactAnalysis08_00_00_01_00_00_255_02(firsTime));

                int u_obis = Convert.ToInt32(
                    DefinitionLibrary.BasicClass.HexToInt(sB.Substring(28, 2)));
                int class__ = Convert.ToInt32(
                    DefinitionLibrary.BasicClass.HexToInt(sB.Substring(30, 2)));
                int class_1_Index = Convert.ToInt32(
                   DefinitionLibrary.BasicClass.HexToInt(sB.Substring(32, 2)));

                int voltageApplicationVavesDuration = Convert.ToInt32(
                    DefinitionLibrary.BasicClass.HexToInt(sB.Substring(34, 4)));

                int voltageThreshold = Convert.ToInt32(
                DefinitionLibrary.BasicClass.HexToInt(sB.Substring(38, 2)));

                int TotalNumberOfEvents = Convert.ToInt32(
                   DefinitionLibrary.BasicClass.HexToInt(sB.Substring(40, 4)));
                int fine_count = Convert.ToInt32(
                    DefinitionLibrary.BasicClass.HexToInt(sB.Substring(28, 2)));
                int sB_ = (int)
                   DefinitionLibrary.BasicClass.HexToInt(sB.Substring(46, 8));
                int TotalTimeDominantEvent = Convert.ToInt32(
                            DefinitionLibrary.BasicClass.HexToInt(sB.Substring(54, 2)));
                int allTimeGoingoff = (int)
                    DefinitionLibrary.BasicClass.HexToInt(sB.Substring(56, 8));


                // All params are text: param1 is the class name, param2 and param3 are the
                // 4-character fields at 34 and 40, param4 is the raw field at 46, and param5 is
                // the periodOfIntegration result.
                reStringData.param1 = ClassDefinitionToDecoder.nameCodEventVoltage(class__);
                reStringData.param2 = voltageApplicationVavesDuration.ToString();
                reStringData.param3 = TotalNumberOfEvents.ToString();

                reStringData.param4 = sB_.ToString();
                reStringData.param5 = DefinitionLibrary.BasicClass.periodOfIntegration(allTimeGoingoff).ToString();

                return reStringData;
            }
            catch
            {
                return null;
            }


        }

        /// <summary>
        /// Uses the same "090C" search as resultEventStringData, with a 50-character minimum
        /// matching the end of the 8-character field at 42. param1 is the class byte at 30 named by
        /// nameEventsCommunication, param2 the byte at 34, param3 the byte at 38, and param4 the
        /// field at 42 through periodOfIntegration.
        /// </summary>
        public static DefinitionLibrary.ResultEvent resultCommunicationEventStringData(string date)
        {
            string sB = String.Empty;
            // As in resultEventStringData, a null or very short date throws here, before the try
            // block.
            if (date.Substring(0, 4) == "090C" && date.Length >= 50)
            {
                sB = date;
            }
            else
            {
                int location = -1;
                location = date.IndexOf("090C");
                if (location >= 0)
                {
                    sB = date.Substring(location, date.Length - location);
                }
                if (sB.Length < 50)
                    return null;
            }
            try
            {
                DefinitionLibrary.ResultEvent reStringData= DefinitionLibrary.ResultEvent.createResultEvent();
                string firsTime = sB.Substring(4, 16);
                reStringData.commitTime = Convert.ToDateTime(
                    compactAnalysis08_00_00_01_00_00_255_02(firsTime));

                int u_obis = Convert.ToInt32(
                    DefinitionLibrary.BasicClass.HexToInt(sB.Substring(28, 2)));
                int class__ = Convert.ToInt32(
                    DefinitionLibrary.BasicClass.HexToInt(sB.Substring(30, 2)));
                int class_1_Index = Convert.ToInt32(
                    DefinitionLibrary.BasicClass.HexToInt(sB.Substring(32, 2)));
                int TotalNumberOfEvents = Convert.ToInt32(
                   DefinitionLibrary.BasicClass.HexToInt(sB.Substring(34, 2)));
                int u_obisVoltageEventMLR = Convert.ToInt32(
                    DefinitionLibrary.BasicClass.HexToInt(sB.Substring(36, 2)));
                int class_V = Convert.ToInt32(
                    DefinitionLibrary.BasicClass.HexToInt(sB.Substring(38, 2)));
                int u_obisVotageEventMLR = Convert.ToInt32(
                   DefinitionLibrary.BasicClass.HexToInt(sB.Substring(40, 2)));
                int u_obisVolt = (int)
                    DefinitionLibrary.BasicClass.HexToInt(sB.Substring(42, 8));
                // Bytes at 28, 32, 36 and 40 are parsed, so a non-hex character there still sends
                // the call to the catch and returns null.
                reStringData.param1 = ClassDefinitionToDecoder.nameEventsCommunication(class__);
                reStringData.param2 = TotalNumberOfEvents.ToString();
                reStringData.param3 = class_V.ToString();
                reStringData.param4 =DefinitionLibrary.BasicClass.periodOfIntegration(u_obisVolt).ToString();


                return reStringData;
            }
            catch
            {
                return null;
            }
        }

       
        /// <summary>
        /// Maps a dotted code to the decoder for that event record layout. The code must match
        /// exactly, including two-digit parts and "255", the form obisCodColumnsProfil produces
        /// with ToString("00").
        /// </summary>
        public static DefinitionLibrary.dgresultEventForStringData metodResultEventForString(string x)
        {
            if (x == "00.00.99.98.01.255")
                return resultEventCurrentStringData;
            if (x == "00.00.99.98.00.255")
                return resultEventStringData;
            if (x == "00.00.99.98.02.255")
                return resultEventPowerOnOffStringData;
            if (x == "00.00.99.98.03.255")
                return resultEventDataCorrecion;
            if (x == "00.00.99.98.04.255")
                return resultEventExternalInfluence;
            if (x == "00.00.99.98.05.255")
                return resultCommunicationEventStringData;
            if (x == "00.00.99.98.06.255")
                return resultAccessControlEventStringData;
            if (x == "00.00.99.98.07.255")
                return resultEventSelfDiagnosisesStringData;
            if (x == "00.00.99.98.08.255")
                return resultEventExcessTangentStringData;
            if (x == "00.00.99.98.09.255")
                return resultEventExcessQualityNetData;
            if (x == "00.00.99.98.13.255")
                return resultEventCorrectionDateTimeStringData;
            // An unknown code returns null, so a caller must check before invoking the delegate.
            return null;
        }

        /// <summary>
        /// Uses the same layout and 50-character rule as resultCommunicationEventStringData. The
        /// class byte is named with nameAccessControlEvents.
        /// </summary>
        public static DefinitionLibrary.ResultEvent resultAccessControlEventStringData(string date)
        {
            string sB = String.Empty;
            if (date.Substring(0, 4) == "090C" && date.Length >= 50)
            {
                sB = date;
            }
            else
            {
                int location = -1;
                location = date.IndexOf("090C");
                if (location >= 0)
                {
                    sB = date.Substring(location, date.Length - location);
                }
                if (sB.Length < 50)
                    return null;
            }
            try
            {
                DefinitionLibrary.ResultEvent reStringData = DefinitionLibrary.ResultEvent.createResultEvent();
                string firsTime = sB.Substring(4, 16);
                reStringData.commitTime = Convert.ToDateTime(
                    compactAnalysis08_00_00_01_00_00_255_02(firsTime));

                int u_obis = Convert.ToInt32(
                    DefinitionLibrary.BasicClass.HexToInt(sB.Substring(28, 2)));
                int class__ = Convert.ToInt32(
                    DefinitionLibrary.BasicClass.HexToInt(sB.Substring(30, 2)));
                int class_1_Index = Convert.ToInt32(
                   DefinitionLibrary.BasicClass.HexToInt(sB.Substring(32, 2)));
                int TotalNumberOfEvents = Convert.ToInt32(
                   DefinitionLibrary.BasicClass.HexToInt(sB.Substring(34, 2)));
                int u_obisVoltageEventMLR = Convert.ToInt32(
                    DefinitionLibrary.BasicClass.HexToInt(sB.Substring(36, 2)));
                int class_V = Convert.ToInt32(
                   DefinitionLibrary.BasicClass.HexToInt(sB.Substring(38, 2)));
                int u_obisVotageEventMLR = Convert.ToInt32(
                   DefinitionLibrary.BasicClass.HexToInt(sB.Substring(40, 2)));
                int u_obisVolt = (int)
                    DefinitionLibrary.BasicClass.HexToInt(sB.Substring(42, 8));


                reStringData.param1 = ClassDefinitionToDecoder.nameAccessControlEvents(class__);
                reStringData.param2 = TotalNumberOfEvents.ToString();
                reStringData.param3 = class_V.ToString();
                // Unlike the communication decoder, the 8-character field at 42 is stored as a
                // plain integer, not passed through periodOfIntegration.
                reStringData.param4 = u_obisVolt.ToString();
                

                return reStringData;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads a fixed layout from the start of date, with no "090C" search or length check. It
        /// takes the date at 4–19, a byte at 30 named by nameCodEventCureent, and 8 characters at
        /// 34 through periodOfIntegration. A null date, or one shorter than 42 characters, ends in
        /// the catch and returns null.
        /// </summary>
        public static DefinitionLibrary.ResultEvent resultEventCurrentStringData(string date)
        {
            // The ResultEvent is created before the try, but any failure still returns null, never
            // a partly filled object.
            DefinitionLibrary.ResultEvent reStringData = DefinitionLibrary.ResultEvent.createResultEvent();
            try
            {
                string firsTime = date.Substring(4, 16);
                reStringData.commitTime = Convert.ToDateTime(
                    compactAnalysis08_00_00_01_00_00_255_02(firsTime));

                int u_obis = Convert.ToInt32(
                    DefinitionLibrary.BasicClass.HexToInt(date.Substring(30, 2)));
                int u_obisVoltageEventMLR = (int)
                   DefinitionLibrary.BasicClass.HexToInt( date.Substring(34, 8));


                reStringData.param1 = ClassDefinitionToDecoder.nameCodEventCureent(u_obis);
                reStringData.param2 = DefinitionLibrary.BasicClass.periodOfIntegration(u_obisVoltageEventMLR).ToString();
             

                return reStringData;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Carries two dates: commitTime from characters 4–19, and param1 from the 16 characters
        /// starting at 32, since kali starts at 28. The byte at 56–57 must be "06", or the result
        /// is null. A date shorter than 66 characters returns null through the catch.
        /// </summary>
        public static DefinitionLibrary.ResultEvent resultEventCorrectionDateTimeStringData(string date)
        {
            DefinitionLibrary.ResultEvent reStringData = DefinitionLibrary.ResultEvent.createResultEvent();
            try
            {
                string firsTime = date.Substring(4, 16);
                reStringData.commitTime = Convert.ToDateTime(
                    compactAnalysis08_00_00_01_00_00_255_02(firsTime));
                string kali = date.Substring(28, date.Length-28);

                string kali1 = kali.Substring(4, 16);
                reStringData.param1 = Convert.ToDateTime(
                    compactAnalysis08_00_00_01_00_00_255_02(kali1)).ToString();
                // The Substring chain is the same as checking the two characters at kali 28.
                if (kali.Substring(28, kali.Length-28).Substring(0, 2) != "06")
                    return null;
                // The value is the 4-byte field after that 06 tag.
                int u_obisVolt = (int)
                    DefinitionLibrary.BasicClass.HexToInt(kali.Substring(30, 8));

                reStringData.param2 = DefinitionLibrary.BasicClass.periodOfIntegration(u_obisVolt).ToString();


                return reStringData;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same layout as resultEventCurrentStringData, with the byte at 30 named by
        /// nameCodEventPowerOnOff.
        /// </summary>
        public static DefinitionLibrary.ResultEvent resultEventPowerOnOffStringData(string date)
        {
            DefinitionLibrary.ResultEvent reStringData = DefinitionLibrary.ResultEvent.createResultEvent();
            try
            {
                string firsTime = date.Substring(4, 16);
                reStringData.commitTime = Convert.ToDateTime(
                    compactAnalysis08_00_00_01_00_00_255_02(firsTime));

                int u_obis = Convert.ToInt32(
                  DefinitionLibrary.BasicClass.HexToInt(date.Substring(30, 2)));
                int u_obisVoltageEventMLR = (int)
                   DefinitionLibrary.BasicClass.HexToInt(date.Substring(34, 8));

                reStringData.param1 = ClassDefinitionToDecoder.nameCodEventPowerOnOff(u_obis);
                reStringData.param2 = DefinitionLibrary.BasicClass.periodOfIntegration(u_obisVoltageEventMLR).ToString();
            }
            catch
            {
                return null;
            }
            // Reached only when nothing in the try block threw.
            return reStringData;
        }

        /// <summary>
        /// Same layout as resultEventCurrentStringData, with the byte at 30 named by
        /// nameEventsSelfDiagnosises. Any exception returns null.
        /// </summary>
        public static DefinitionLibrary.ResultEvent resultEventSelfDiagnosisesStringData(string date)
        {
            DefinitionLibrary.ResultEvent reStringData = DefinitionLibrary.ResultEvent.createResultEvent();
            try
            {
                string firsTime = date.Substring(4, 16);
                reStringData.commitTime = Convert.ToDateTime(
                    compactAnalysis08_00_00_01_00_00_255_02(firsTime));

                int u_obis = Convert.ToInt32(
                    DefinitionLibrary.BasicClass.HexToInt(date.Substring(30, 2)));
                int u_obisVoltageEventMLR = (int)
                   DefinitionLibrary.BasicClass.HexToInt( date.Substring(34, 8));
                reStringData.param1 = ClassDefinitionToDecoder.nameEventsSelfDiagnosises(u_obis);
                reStringData.param2 = DefinitionLibrary.BasicClass.periodOfIntegration(u_obisVoltageEventMLR).ToString();
            }
            catch
            {
                return null;
            }
            return reStringData;
        }

        /// <summary>
        /// Same layout as resultEventCurrentStringData, with the byte at 30 named by
        /// nameEventsExternalInfluences. Any exception returns null.
        /// </summary>
        public static DefinitionLibrary.ResultEvent resultEventExternalInfluence(string date)
        {
            DefinitionLibrary.ResultEvent reStringData = DefinitionLibrary.ResultEvent.createResultEvent();
            try
            {
                string firsTime = date.Substring(4, 16);
                reStringData.commitTime = Convert.ToDateTime(
                    compactAnalysis08_00_00_01_00_00_255_02(firsTime));

                int u_obis = Convert.ToInt32(
                    DefinitionLibrary.BasicClass.HexToInt(date.Substring(30, 2)));
                int u_obisVoltageEventMLR = (int)
                    DefinitionLibrary.BasicClass.HexToInt( date.Substring(34, 8));
                reStringData.param1 = ClassDefinitionToDecoder.nameEventsExternalInfluences(u_obis);
                reStringData.param2 = DefinitionLibrary.BasicClass.periodOfIntegration(u_obisVoltageEventMLR).ToString();
            }
            catch
            {
                return null;
            }
            return reStringData;
        }



        /// <summary>
        /// Uses the same "090C" search as resultEventStringData, with a 46-character minimum
        /// matching the end of the 8-character field at 38. param1 names the byte at 30 through
        /// namecodEventDataCorrection, param2 is the byte at 34, and param3 is the field at 38
        /// through periodOfIntegration.
        /// </summary>
        public static DefinitionLibrary.ResultEvent resultEventDataCorrecion(string date)
        {
            string sB = String.Empty;
            if (date.Substring(0, 4) == "090C" && date.Length >= 46)
            {
                sB = date;
            }
            else
            {
                int location=-1;
                location = date.IndexOf("090C");
                if(location >= 0)
                {
                    sB= date.Substring(location, date.Length - location);
                }
                if (sB.Length < 46)
                    return null;
            }
            // This point is reached only with an sB of at least 46 characters, so later failures
            // come from parsing, not from length.
            DefinitionLibrary.ResultEvent reStringData= DefinitionLibrary.ResultEvent.createResultEvent();
            try
            {
                string firsTime = sB.Substring(4, 16);
                reStringData.commitTime = Convert.ToDateTime(
                    compactAnalysis08_00_00_01_00_00_255_02(firsTime));
                int u_obis = Convert.ToInt32(
                    DefinitionLibrary.BasicClass.HexToInt(sB.Substring(28, 2)));
                int class_1_Index = Convert.ToInt32(
                   DefinitionLibrary.BasicClass.HexToInt(sB.Substring(30, 2)));
                int class_V = Convert.ToInt32(
                   DefinitionLibrary.BasicClass.HexToInt(sB.Substring(32, 2)));
                int index = Convert.ToInt32(
                   DefinitionLibrary.BasicClass.HexToInt(sB.Substring(34, 2)));
                int u_obisVotageEventMLR = Convert.ToInt32(
                    DefinitionLibrary.BasicClass.HexToInt(sB.Substring(36, 2)));
                int u_obisVolt = (int)
                   DefinitionLibrary.BasicClass.HexToInt(sB.Substring(38, 8));


                // The name comes from class_1_Index, the byte at 30, not from the byte at 28.
                reStringData.param1 = ClassDefinitionToDecoder.namecodEventDataCorrection(class_1_Index);
                reStringData.param2 = index.ToString();
                reStringData.param3 = DefinitionLibrary.BasicClass.periodOfIntegration(u_obisVolt).ToString();
              

                return reStringData;
            }
            catch
            {
                return null;
            }

        }
        /// <summary>
        /// Same layout as resultEventCurrentStringData, with the byte at 30 named by
        /// nameEventsExcessTangent. Any exception returns null.
        /// </summary>
        public static DefinitionLibrary.ResultEvent resultEventExcessTangentStringData(string date)
        {
            DefinitionLibrary.ResultEvent reStringData = DefinitionLibrary.ResultEvent.createResultEvent();
            try
            {
                string firsTime = date.Substring(4, 16);
                reStringData.commitTime = Convert.ToDateTime(
                    compactAnalysis08_00_00_01_00_00_255_02(firsTime));

                int u_obis = Convert.ToInt32(
                    DefinitionLibrary.BasicClass.HexToInt(date.Substring(30, 2)));

                int u_obisVoltageEventMLR = (int)
                   DefinitionLibrary.BasicClass.HexToInt( date.Substring(34, 8));

                reStringData.param1 = ClassDefinitionToDecoder.nameEventsExcessTangent(u_obis);
                reStringData.param2 = DefinitionLibrary.BasicClass.periodOfIntegration(u_obisVoltageEventMLR).ToString();
            }
            catch
            {
                return null;
            }
            return reStringData;
        }

        /// <summary>
        /// Same layout as resultEventCurrentStringData, with the byte at 30 named by
        /// nameEventsQualityNetwork. Any exception returns null.
        /// </summary>
        public static DefinitionLibrary.ResultEvent resultEventExcessQualityNetData(string date)
        {
            DefinitionLibrary.ResultEvent reStringData = DefinitionLibrary.ResultEvent.createResultEvent();
            try
            {
                string firsTime = date.Substring(4, 16);
                reStringData.commitTime = Convert.ToDateTime(
                    compactAnalysis08_00_00_01_00_00_255_02(firsTime));

                int u_obis = Convert.ToInt32(
                    DefinitionLibrary.BasicClass.HexToInt(date.Substring(30, 2)));
                int u_obisVoltageEventMLR = (int)
                   DefinitionLibrary.BasicClass.HexToInt( date.Substring(34, 8));

                reStringData.param1 = ClassDefinitionToDecoder.nameEventsQualityNetwork(u_obis);
                reStringData.param2 = DefinitionLibrary.BasicClass.periodOfIntegration(u_obisVoltageEventMLR).ToString();
            }
            catch
            {
                return null;
            }
            return reStringData;
        }



        /// <summary>
        /// Returns 1 when signUanBlockAnswer or signEndBlockAnswer occurs after the E6E700 marker,
        /// and −1 otherwise. A missing marker, or one at index 0, also gives −1. Unlike the
        /// splitters it does not remove spaces, so the marker and signatures must appear unspaced
        /// in x, and a null x throws.
        /// </summary>
        public static int containBlockAnswer(string x)
        {
            int flag = -1;
            int location = 0;
            // Searching only the text after the marker keeps the signatures from matching inside
            // the reply's header.
            if ((location = x.IndexOf("E6E700")) <= 0)
            {
                return flag;
            }
            string answer = x.Substring(location + 6, x.Length - location - 6);
            int find_01 = answer.IndexOf(DefinitionLibrary.BasicClass.signUanBlockAnswer);
            int find_02 = answer.IndexOf(DefinitionLibrary.BasicClass.signEndBlockAnswer);
            int find_03 = answer.IndexOf(DefinitionLibrary.BasicClass.signUanBlockAnswer);
            if ( find_01 >= 0 || find_02 >= 0 || find_03 >= 0)
                return 1;
            else
                return flag;
        }

        /// <summary>
        /// Checks an association reply step by step. It returns the four characters after "A10302",
        /// or a text naming the first piece that is missing. The byte right after the marker must
        /// be 61; "A10906" and "A10302" may appear anywhere after it. Example:
        /// "…E6E70061…A10906…A103020001…" returns "0001".
        /// </summary>
        public static string analysisSecondLevelAssociation(string answer)
        {
            if (String.IsNullOrEmpty(answer))
                return "answer==empty";
            int location = 0;
            answer = answer.Replace(" ", "");
            try
            {
                if ((location = answer.IndexOf("E6E700")) <= 0)
                {
                    return "NOT FOUND  E6E700";
                }
                string answer_1 = answer.Substring(location+6, answer.Length - location-6);

                // Fewer than two characters after the marker throw here, and the catch handles
                // that as well.
                if (answer_1.Substring(0, 2) != "61")
                {
                    return "NOT FOUND  61" ;
                }
                int flag = -1;
                if((flag= answer_1.IndexOf("A10906")) < 0)
                    return "NOT FOUND  A10906";
                int flag_01 = -1;
               if( (flag_01 = answer_1.IndexOf("A10302")) < 0)
                   return "NOT FOUND  A10302";
                // IndexOf finds the first "A10302", so everything up to and including it is
                // removed. Fewer than four characters after it throw ArgumentOutOfRangeException.
                answer_1 = answer_1.Substring(flag_01 + 6, answer_1.Length - flag_01 - 6);

                return answer_1.Substring(0, 4);
            }
            catch (SystemException ex)
            {
                // All the exceptions thrown above derive from SystemException, so they come back
                // as this text, stack trace included, instead of propagating.
                return "ERROR DECODING : " + ex.Message +" "+ex.Source+" "+ ex.StackTrace.ToString();
            }


        }

        /// <summary>
        /// Fills a DeviationArgument from the Status, disableTransferWinterSummer, Deviation (into
        /// timeZone), StatusPeriodBegin and StatusPeriodEnd settings. A missing key throws
        /// NullReferenceException. It sets neither dateTime nor signEndBeginPeriod, which
        /// deviationSelectiveDateTime and the DeviationArgument status overload both read, so the
        /// caller has to set them.
        /// </summary>
        public static DefinitionLibrary.DeviationArgument createSpecificArgument()
        {
            DefinitionLibrary.DeviationArgument deviationArgument = DefinitionLibrary.DeviationArgument.createDeviationArgument();
            deviationArgument.status = ConfigurationManager.AppSettings["Status"].ToString();
            deviationArgument.disableTransferWinterSummer = ConfigurationManager.AppSettings["disableTransferWinterSummer"].ToString();
            deviationArgument.timeZone = ConfigurationManager.AppSettings["Deviation"].ToString();
            deviationArgument.statusPeriodBegin = ConfigurationManager.AppSettings["StatusPeriodBegin"].ToString();
            deviationArgument.statusPeriodEnd = ConfigurationManager.AppSettings["StatusPeriodEnd"].ToString();
            return deviationArgument;
        }


    }
}
