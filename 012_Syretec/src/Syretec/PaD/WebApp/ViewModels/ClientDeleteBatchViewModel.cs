/*
 * Checks that a batch-delete request names at least one local port; a null or empty array yields a
 * single "required" error.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Syretec.PaD.WebApp.ViewModels
{
    public class ClientDeleteBatchViewModel
    {
        public int[] LocalPorts { get; set; }

        public ModelStateDictionary Validate()
        {
            var res = new ModelStateDictionary();

            if (LocalPorts == null || LocalPorts.Length == 0)
                res.AddModelError(nameof(LocalPorts), "required");

            return res;
        }
    }
}
