using TextStorage;

namespace Stores.Services
{
    /// <summary>
    /// One of the file stores the start registers, each at its own path; read and written whole.
    /// </summary>
    internal interface IStoreService : ITextStorage
    {
    }
}
