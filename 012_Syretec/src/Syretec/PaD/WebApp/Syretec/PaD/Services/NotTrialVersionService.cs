namespace Syretec.PaD.WebApp.Syretec.PaD.Services
{
    using global::Syretec.PaD.Repository;
    using global::Syretec.PaD.Domain;
    using global::Syretec.ServerRouter.Description;

    /// <summary>
    /// Unrestricted mode: every port and client may be added and snapshots pass through unchanged.
    /// </summary>
    public class NotTrialVersionService : ITrialVersionService
    {
        public bool CanAddPort(R2ClientType clientType) => true;

        /// <summary>
        /// Проверяет можно ли добавлять новые клиенты
        /// В бесплатной версии есть ограничения на количество
        /// </summary>
        public bool CanAddClient(ExternalPort port) => true;

        /// <summary>
        /// Применяет ограничения к снимку данных
        /// </summary>
        public DataSnapshot EnforceConstraints(DataSnapshot snapshot) => snapshot;
    }
}
