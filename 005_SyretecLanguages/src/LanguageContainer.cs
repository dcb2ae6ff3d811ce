/*
 * Data contract for one language file: a locale name and the key/value strings it defines.
 */
using Syretec.Types.Log;
using System;
using System.Runtime.Serialization;

namespace Syretec.Languages
{
   [DataContract(Namespace = LanguageHelper.Namespace)]
   public class LanguageContainer
   {
      [DataMember(Order = 1)]
      public String Locale { get; set; }

      [DataMember(Order = 2)]
      public LanguageString[] Strings { get; set; }
   }

}
