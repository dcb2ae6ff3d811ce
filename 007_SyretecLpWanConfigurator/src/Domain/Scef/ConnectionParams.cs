/*
 * Credentials and notification target for an SCEF link; Empty builds an instance with four empty
 * strings, and IsEmpty recognises it.
 */
namespace Syretec.LpWan.Configurator.Domain.Scef
{
    public class ConnectionParams
    {
        public ConnectionParams(
            string notificationUri, 
            string scsAsId, 
            string username, 
            string password)
        {
            NotificationUri = notificationUri;
            ScsAsId = scsAsId;
            Username = username;
            Password = password;
        }

        public string NotificationUri { get; }
        public string ScsAsId { get; }
        public string Username { get; }
        public string Password { get; }

        public static ConnectionParams Empty()
        {
            return new ConnectionParams(string.Empty, string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// Only NotificationUri is tested. An empty URI counts as empty even if the other fields
        /// are set, while a null URI does not.
        /// </summary>
        public bool IsEmpty()
        {
            return NotificationUri == string.Empty;
        }
    }
}
