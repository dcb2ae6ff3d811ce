/*
 * Handler that does nothing, for setups where a lost connection needs no reaction.
 */
namespace Syretec.LpWan.Configurator.Services
{
    public class EmptyConnectionLostHandler : IConnectionLostHandler
    {
        public void Handle()
        {
        }
    }
}
