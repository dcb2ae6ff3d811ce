namespace Syretec.LpWan.Configurator.Environment
{
    public interface IEnvironment
    {
        /// <summary>
        /// The base folder of user data; templates are kept in its Templates subfolder.
        /// </summary>
        string GetUserDataPath();
    }
}
