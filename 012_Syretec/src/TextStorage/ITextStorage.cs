/*
 * Contract that writes one whole string and reads it back in full.
 */
namespace TextStorage
{
    internal interface ITextStorage
    {
        void WriteAll(string data);
        string ReadAll();
    }
}
