/*
 * Checks the list of modem ids chosen for a batch delete, which must be non-null, non-empty and
 * free of repeats.
 */
namespace Syretec.PaD.WebApp.ViewModels {
    using Microsoft.AspNetCore.Mvc.ModelBinding;
    using System.Linq;

    public class ModemDeleteBatchViewModel {
        private int[] _ids;

        public int[] Ids {
            get { return _ids; }
            set { _ids = value; }
        }

        public ModelStateDictionary Validate() {
            ModelStateDictionary result = new ModelStateDictionary();

            if (Ids == null || Ids.Length == 0) {
                result.AddModelError(nameof(Ids), global::Resources.ResourceDecoder.ReadStringAt(23870));
            } else if (Ids.Count() != Ids.Distinct().Count()) {
                result.AddModelError(nameof(Ids), global::Resources.ResourceDecoder.ReadStringAt(24336));
            }

            return result;
        }
    }
}
