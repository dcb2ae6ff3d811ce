using System;
using System.Collections.Generic;

namespace DefinitionLibrary
{
    /// <summary>Decodes one answer (hex text) into its text.</summary>
    public delegate string dgDecoderMetod(string answer);
    /// <summary>The requests ("class,OBIS,attribute") that read one event journal.</summary>
    public delegate List<string> dgCommandListJournal();
    /// <summary>Decodes one journal record into an event.</summary>
    public delegate ResultEvent dgresultEventForStringData(string data);

    /// <summary>
    /// Whether a decoder is looked up for an attribute or for a method; the numbers are those of
    /// a command's typeAtribOrMetod (1 attribute, 0 method).
    /// </summary>
    public enum typeRequestDecoder
    {
        multiEmployment = 0,
        singleEmployment = 1
    }

    public static class AnalysisDataDLMS
    {
        public enum enumTypeRequest
        {
            typeRequestMetod = 0,
            typeRequestAttribute = 1
        }
    }

    /// <summary>One event of a journal: when, and up to five texts.</summary>
    public class ResultEvent
    {
        public DateTime commitTime;
        public string param1, param2, param3, param4, param5;

        public static ResultEvent createResultEvent() => new ResultEvent();
    }

    /// <summary>One record of a profile: when, and up to eight values.</summary>
    public class ResultAnswerProfil
    {
        public DateTime commitTime;
        public double param1, param2, param3, param4, param5, param6, param7, param8;
    }

    /// <summary>What a decoded value needs to be placed in time: the meter's time zone deviation and status settings.</summary>
    public class DeviationArgument
    {
        public DateTime dateTime;
        public string timeZone;
        public string status;
        public string statusPeriodBegin;
        public string statusPeriodEnd;
        public string signEndBeginPeriod;
        public string disableTransferWinterSummer;

        public static DeviationArgument createDeviationArgument() => new DeviationArgument();
    }

    /// <summary>A value decoded from the front of an answer, and what of the answer remains.</summary>
    public class ResultDecodingRemainder
    {
        public string typeValue;
        public List<string> valueS;
        public string remainder;

        public static ResultDecodingRemainder createResultDecodingRemainder() => new ResultDecodingRemainder();
    }

    /// <summary>The undecoded tail of the last block of a block-transfer answer, carried into the next block.</summary>
    public static class RemainderAnswer
    {
        public static string remainderAnswer0702 = string.Empty;
        public static string remainderAnswer0703 = string.Empty;
    }
}
