namespace Syretec.LpWan.Configurator.Repository.Scef
{
    public interface IRepositoryManager
    {
        /// <summary>
        /// Returns the repository of storeId, creating it on first use.
        /// </summary>
        IRepository GetOrCreate(string storeId);
        void Close(string storeId);
    }
}
