/*
 * Carries a single password value bound from a login request.
 */
namespace Syretec.PaD.WebApp.ViewModels
{
    public class AuthLoginViewModel
    {
        public string Password { get; set; }
    }
}
