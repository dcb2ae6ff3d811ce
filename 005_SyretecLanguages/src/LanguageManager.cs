/*
 * Loads every .lng file in a directory into per-locale string tables and serves translations from
 * them. LoadLanguages has Load deserialize all files first, then merges each container's strings
 * into the table for its locale under a shared lock. GetAvailableLocales and Translate read those
 * tables under the same lock. Translate falls back to the text it was given whenever the locale,
 * table or key is missing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using Syretec.Types;
using Syretec.Types.Log;

namespace Syretec.Languages
{
   public class LanguageManager : IDisposable, ILanguageManager
   {
      public void Dispose() { }

      private const string LanguageExtension = "lng";

      /// <summary>
      /// A parse failure in Load aborts before anything is merged, but a neutral locale throws
      /// mid-merge, so containers merged before it stay loaded; either way the exception is traced
      /// and false returned.
      /// </summary>
      public Boolean LoadLanguages(String path)
      {
         try
         {
            if (TraceUtils.IsTrace(TraceLevel.Info))
               TraceUtils.WriteLine("LanguageManager.LoadLanguages");
            lock (_lock)
            {
               foreach (var container in Load(path))
               {
                  LanguageTable table;
                  if (!_languages.TryGetValue(container.Locale, out table))
                  {
                     // The table is checked and rejected before being stored, so a neutral culture
                     // (a language without a region) never enters _languages.
                     table = new LanguageTable { Locale = new CultureInfo(container.Locale) };
                     if (table.Locale.IsNeutralCulture)
                        throw new Exception("Cannot specify neutral locale");
                     _languages[container.Locale] = table;
                  }
                  // Duplicate keys, within a file or across files of the same locale, overwrite
                  // earlier entries, so the last one read wins.
                  foreach (var str in container.Strings)
                     table.Strings[str.Key] = new LocalizedText(str.Key, container.Locale, str.Value);
               }
            }
            if (TraceUtils.IsTrace(TraceLevel.Info))
               TraceUtils.WriteLine("LanguageManager.LoadLanguages - OK");
            return true;
         }
         catch (Exception e)
         {
            TraceUtils.WriteException(e, "LanguageManager.Load");
         }
         return false;
      }

      public String[] GetAvailableLocales()
      {
         lock (_lock)
         {
            var ret = new List<String>();
            foreach (var k in _languages.Keys)
               ret.Add(k);
            return ret.ToArray();
         }
      }

      public LocalizedText Translate(String locale, LocalizedText defaultText)
      {
         lock (_lock)
         {
            // Lookups are exact, case-sensitive matches on the locale string from the file and on
            // the key.
            if (locale == null || defaultText?.Key == null)
               return defaultText;
            LanguageTable table;
            if (!_languages.TryGetValue(locale, out table))
               return defaultText;
            LocalizedText retText;
            if (!table.Strings.TryGetValue(defaultText.Key, out retText))
               return defaultText;
            // Returns the stored instance itself, not a copy.
            return retText;
         }
      }

      private List<LanguageContainer> Load(String path)
      {
         var ret = new List<LanguageContainer>();
         // Only the top directory is searched, and the order of the returned files decides which
         // duplicate key wins.
         var paths = Directory.GetFiles(path, $"*.{LanguageExtension}");
         for (var i = 0; i < Utils.Length(paths); ++i)
         {
            var file = new FileStream(paths[i], FileMode.Open, FileAccess.Read);
            try
            {
               var serializer = new DataContractSerializer(typeof(LanguageContainer));
               var languages = (LanguageContainer)serializer.ReadObject(file);
               if (languages != null)
                  ret.Add(languages);
            }
            finally
            {
               // Closes the stream even when deserialization throws; the exception still reaches
               // LoadLanguages.
               file.Close();
            }
         }
         return ret;
      }

      private readonly Object _lock = new Object();
      /// <summary>
      /// Keyed by the Locale string exactly as written in each file, not by the normalized culture
      /// name.
      /// </summary>
      private readonly Dictionary<String, LanguageTable> _languages = new Dictionary<String, LanguageTable>();

      private class LanguageTable
      {
         public CultureInfo Locale = CultureInfo.InvariantCulture;
         public readonly Dictionary<String, LocalizedText> Strings = new Dictionary<String, LocalizedText>();
      }
   }

}
