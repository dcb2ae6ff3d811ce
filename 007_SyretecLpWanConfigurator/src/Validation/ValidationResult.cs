/*
 * Collects error messages grouped by key. Every Add returns the same instance for chaining.
 * Converting to bool gives true when no errors are recorded.
 */
using System.Collections.Generic;

namespace Syretec.LpWan.Configurator.Validation
{
    public class ValidationResult: IValidationResult
    {
        public bool HasErrors() => Errors.Count > 0;
        public bool HasErrors(string key) => Errors.ContainsKey(key);

        public Dictionary<string,List<string>> Errors { get; } = new Dictionary<string, List<string>>();

        /// <summary>
        /// Repeating the same message under a key stores it twice, because messages are appended to
        /// the key's list and not deduplicated. Keys are compared with the dictionary's default
        /// ordinal, case-sensitive comparer.
        /// </summary>
        public IValidationResult Add(string key, string message)
        {
            if (Errors.ContainsKey(key))
            {
                Errors[key].Add(message);
            }
            else
            {
                Errors.Add(key,new List<string>{message});
            }

            return this; 
        }

        /// <summary>
        /// Merges by copying each message of the other result through Add, so keys that already
        /// exist get their lists extended.
        /// </summary>
        public IValidationResult Add(IValidationResult resultToUnionWith) 
        {
            foreach (KeyValuePair<string, List<string>> entry in resultToUnionWith.Errors)
                entry.Value.ForEach(message => { Add(entry.Key, message); });
            
            return this;
        }
        
        /// <summary>
        /// This overload returns the concrete type, so code holding a ValidationResult keeps it
        /// through chained calls.
        /// </summary>
        public ValidationResult Add(ValidationResult resultToUnionWith)
        {
            Add((IValidationResult) resultToUnionWith);
            return this;
        }

        public void Clear() => Errors.Clear();

        public static implicit operator bool(ValidationResult validation) =>
            !validation.HasErrors();
    }
}
