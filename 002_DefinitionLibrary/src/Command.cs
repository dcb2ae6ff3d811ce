namespace DefinitionLibrary
{
    /// <summary>A frame to send (hex text) with the description of what it asks.</summary>
    public class Command
    {
        private Command(string commnad, string describCommand, int typeAtribOrMetod)
        {
            this.commnad = commnad;
            this.describCommand = describCommand;
            this.typeAtribOrMetod = typeAtribOrMetod;
        }

        /// <summary>The frame as hex text.</summary>
        public string commnad { get; }
        /// <summary>What the frame asks ("index,OBIS,attribute", "SNRM", "DISCONECT", …).</summary>
        public string describCommand { get; set; }
        /// <summary>1: an attribute is read, 0: a method or a write.</summary>
        public int typeAtribOrMetod { get; }

        public static Command createCommand(string commnad, string describCommand, int typeAtribOrMetod)
        {
            return new Command(commnad, describCommand, typeAtribOrMetod);
        }
    }
}
