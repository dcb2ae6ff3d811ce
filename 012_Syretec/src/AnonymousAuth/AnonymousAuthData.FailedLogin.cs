namespace AnonymousAuth
{
    /// <summary>A failed login: no token and no roles.</summary>
    internal partial class AnonymousAuthData
    {
        public AnonymousAuthData() : base(null, false)
        {
        }
    }
}
