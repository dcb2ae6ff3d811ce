/*
 * Parses a six-character hex string into a method number and an access flag; for any other length
 * the factory returns null.
 */
namespace DefinitionLibrary
{
    public class AccessRightsMetod
    {
        public int numberMetod { get; set; }
        public bool accessMetod { get; set; }
        public string nameMetod { get; set; }

        public AccessRightsMetod()
        { }
        public static AccessRightsMetod createAccessRightsMetod(string x)
        {
            if (x.Length == 6)
            {
                AccessRightsMetod tempObj = new AccessRightsMetod();
                int tempInt = (int)BasicClass.HexToInt(x.Substring(0, 2));
                tempObj.numberMetod = tempInt;

                // The flag is set only when the middle pair is "03", and otherwise stays false;
                // "0A0301" gives method 10, and its last pair 01 is non-zero, so access is true.
                if (x.Substring(2, 2) == "03")
                {
                    if ((int)BasicClass.HexToInt(x.Substring(4,2))==0)
                    {
                        tempObj.accessMetod = false;
                    }
                    else
                    {
                        tempObj.accessMetod = true;
                    }
                }
                return tempObj;
            }
            return null;
        }

    }
}
