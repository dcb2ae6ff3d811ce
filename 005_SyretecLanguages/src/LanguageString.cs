/*
 * One key and its translated text, serialized as an entry in a language file's string list.
 */
using System;
using System.Runtime.Serialization;

namespace Syretec.Languages
{
   [DataContract(Namespace = LanguageHelper.Namespace)]
   public class LanguageString
   {
      [DataMember(Order = 1)]
      public String Key { get; set; }

      [DataMember(Order = 2)]
      public String Value { get; set; }
   }
}
