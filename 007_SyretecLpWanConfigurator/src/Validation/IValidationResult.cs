using System.Collections.Generic;

namespace Syretec.LpWan.Configurator.Validation
{
    public interface IValidationResult
    {
        /// <summary>
        /// Messages grouped by field key; one key may hold several messages.
        /// </summary>
        Dictionary<string, List<string>> Errors { get; }
        bool HasErrors();
        bool HasErrors(string key);
        IValidationResult Add(string key, string message);
        IValidationResult Add(IValidationResult resultToUnionWith);
        void Clear();
    }
}
