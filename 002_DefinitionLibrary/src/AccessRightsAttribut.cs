/*
 * Parses an eight-character hex string into an attribute number and an access-rights value, with
 * objects made only through the static factory, which rejects short input.
 */
namespace DefinitionLibrary
{
    public class AccessRightsAttribut
    {
        public int numberAttribut { get; set; }
        public string accessRights { get; set; }
        public int accessRightsInt { get; set; }
        public string nameAttributS { get; set; }
        public string nullData { get; set; }

        private AccessRightsAttribut(string x)
        {
            if (x.Length == 8)
            {
                numberAttribut = (int)BasicClass.HexToInt(x.Substring(0, 2));
                // Access rights are read only when the second hex pair is "16"; otherwise
                // accessRightsInt stays 0 and accessRights stays null.
                if (x.Substring(2, 2) == "16")
                {
                    accessRightsInt = (int)BasicClass.HexToInt(x.Substring(4, 2));
                    accessRights = BasicClass.attribute_id_enum[accessRightsInt];
                }
            }
        }
        public static AccessRightsAttribut createAccessRightsAttribut(string x)
        {
            // Longer strings pass this check, but the constructor then leaves every field at its
            // default.
            if (x.Length < 8)
            {
                return null;
            }
            return new AccessRightsAttribut(x);
        }
    }
}
