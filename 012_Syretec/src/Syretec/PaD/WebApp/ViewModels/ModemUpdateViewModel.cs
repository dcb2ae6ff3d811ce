/*
 * Reuses every member of ModemCreateViewModel unchanged and adds nothing of its own.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Syretec.PaD.WebApp.ViewModels
{
    public class ModemUpdateViewModel : ModemCreateViewModel
    {

    }
}
