/*
 * Holds a comment and two command strings, set once by the constructor and read-only afterwards;
 * Modem holds a profile and reads its Id as ProfileId.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Syretec.PaD.Domain
{  
    public class ModemProfile
    {        
        public ModemProfile(string comment, string command1, string command2)
        {
            Comment     = comment;
            Command1    = command1;
            Command2    = command2;
        }        

        /// <summary>
        /// Not assigned by the constructor, so it is 0 on a freshly built profile.
        /// </summary>
        public int Id { get; private set; }
        
        public string Comment { get; private set; }

        public string Command1 { get; private set; }

        public string Command2 { get; private set; }
    }
}
