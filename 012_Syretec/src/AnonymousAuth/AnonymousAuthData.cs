using Syretec.PaD.Services;

namespace AnonymousAuth
{
    internal partial class AnonymousAuthData : AuthData
    {
    }
}
