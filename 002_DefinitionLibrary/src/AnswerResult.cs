/*
 * Pairs the bytes read in reply with the command that was written, built through a static factory;
 * only the error description can change afterwards.
 */
namespace DefinitionLibrary
{
    public class AnswerResult
    {
        public string DesribError { get; set; }
        public byte[] ReadAnswer { get; }
        public Command WtriteCommand { get; }

        private AnswerResult(byte[] ReadAnswer, Command WtriteCommand)
        {
            this.WtriteCommand = WtriteCommand;
            this.ReadAnswer = ReadAnswer;
        }

        public static AnswerResult createAnswerResult(byte[] ReadAnswer, Command WtriteCommand)
        {
            return new AnswerResult(ReadAnswer, WtriteCommand);
        }
    }
}
