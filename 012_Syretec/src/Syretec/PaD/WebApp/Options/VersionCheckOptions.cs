/*
 * Options object with one settable Url string and no default or validation.
 */
namespace Syretec.PaD.WebApp.Options
{
  public class VersionCheckOptions
  {
    public string Url { get; set; }
  }
}
