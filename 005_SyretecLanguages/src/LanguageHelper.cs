/*
 * Holds the XML namespace shared by the language data contracts.
 */
namespace Syretec.Languages
{
   public static class LanguageHelper
   {
      public const string Namespace = "http://www.syretec.example";
   }
}
