/*
 * Contract with a single parameterless Initialize step for data storage.
 */
namespace Syretec.PaD.Repository
{
    public interface IDataStorageFromTextInitializer
    {
        void Initialize();
    }
}
