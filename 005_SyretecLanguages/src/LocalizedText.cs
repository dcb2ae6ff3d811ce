/*
 * Immutable text carrying a lookup key and locale; LanguageManager.Translate uses the key to swap
 * in the text of another locale.
 */
using System;

namespace Syretec.Languages
{
   public class LocalizedText : ICloneable
   {
      /// <summary>
      /// With an empty key, Translate returns this text unchanged unless a file defines an empty
      /// key.
      /// </summary>
      public LocalizedText(String text) : this(String.Empty, String.Empty, text) { }

      public LocalizedText(String key, String locale, String text)
      {
         Key = key;
         Locale = locale;
         Text = text;
      }

      public String Key { get; }
      public String Locale { get; }
      public String Text { get; }

      public object Clone() => new LocalizedText(Key, Locale, Text);
   }

   public interface ILanguageManager
   {
      LocalizedText Translate(String locale, LocalizedText defaultText);
   }
}
