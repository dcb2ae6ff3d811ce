/*
 * Turns MVC model state into a map from each field key to its error messages, ready to return as
 * validation failures.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System.Collections.Generic;
using System.Linq;

namespace ModelStateExtensions
{
    static class ModelStateErrorExtensions
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Dictionary<string, string[]> ToErrorDictionary(this ModelStateDictionary c)
        {
            // Valid state yields an empty map; when invalid, every entry is kept, so fields
            // without errors map to empty arrays.
            return (!c.IsValid) ? c.Select((KeyValuePair<string, ModelStateEntry> entry) => new
            {
                Key = entry.Key,
                Errors = entry.Value.Errors.Select((ModelError e) => e.ErrorMessage).ToArray()
            }).ToDictionary(x => x.Key, x => x.Errors) : new Dictionary<string, string[]>();
        }
    }
}
