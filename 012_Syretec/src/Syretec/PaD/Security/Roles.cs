namespace Syretec.PaD.Security
{
    /// <summary>The roles a login token carries.</summary>
    public static class Roles
    {
        public const string Administrator = "Administrator";
    }
}
