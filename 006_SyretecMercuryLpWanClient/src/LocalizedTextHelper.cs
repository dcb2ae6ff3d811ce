/*
 * Provides fixed LocalizedText values for client errors and a connected message, each pairing a
 * lookup key with an English default text under the "en-US" locale. One factory method builds an
 * answer-error text that includes an error code.
 */
using Syretec.Mercury.LpWan.Protocol;
using Syretec.Languages;

namespace Syretec.Mercury.LpWan.Client
{
    public static class LocalizedTextHelper
    {
        private const string LocaleDefault = "en-US";
        /// <summary>
        /// Shares the "Error.AnswerError" key with ErrorAnswerError, so only the default text
        /// differs: the interpolation appends errCode's string form in parentheses.
        /// </summary>
        public static LocalizedText ErrorAnswerErrorWithCode(ErrorCode errCode)
            => new LocalizedText("Error.AnswerError", LocaleDefault, $"Answer error ({errCode})");

        public static readonly LocalizedText ErrorConcentratorTimeout = new LocalizedText("Error.ConcentratorTimeout", "en-US", "Data concentrator timeout");
        public static readonly LocalizedText ErrorConcentratorNotConnected = new LocalizedText("Error.ConcentratorNotConnected", "en-US", "Data concentrator not connected");
        public static readonly LocalizedText ErrorAnswerTimeout = new LocalizedText("Error.AnswerTimeout", "en-US", "Answer timeout");
        public static readonly LocalizedText ErrorAnswerDecode = new LocalizedText("Error.AnswerDecode", "en-US", "Error decoding answer");
        public static readonly LocalizedText ErrorAnswerError = new LocalizedText("Error.AnswerError", "en-US", "Answer error");
        public static readonly LocalizedText ErrorIncorrectParams = new LocalizedText("Error.IncorrectParams", "en-US", "Incorrect parameters");
        public static readonly LocalizedText MessageConnected = new LocalizedText("Message.Connected", "en-US", "Connected");
    }
}
