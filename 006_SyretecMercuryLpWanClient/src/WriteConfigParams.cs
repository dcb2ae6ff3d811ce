/*
 * Bundles WriteConfig's inputs: whether to clear existing configuration, and the entries to write.
 */
using Syretec.Languages;
using Syretec.Mercury.LpWan.Protocol;
using Syretec.Types;

namespace Syretec.Mercury.LpWan.Client
{
    public struct WriteConfigParams
    {
        public bool ClearConfig;

        public ConfigParams[] ConfigParams;
    }
}
