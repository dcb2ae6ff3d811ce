namespace DefinitionLibrary
{
    /// <summary>
    /// Three levels of output, each taking a message that is already formatted.
    /// </summary>
    public interface ILogger
    {
        void Info(string message);
        void Error(string message);
        void Trace(string message);
    }
}
