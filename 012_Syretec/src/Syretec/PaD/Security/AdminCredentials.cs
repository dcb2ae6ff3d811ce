/*
 * Holds a single admin password string as a settable property.
 */
namespace Syretec.PaD.Security {
    internal class AdminCredentials {
        public string AdminPassword { get; set; }
    }
}
