namespace DefinitionLibrary
{
    /// <summary>
    /// One entry of a command list: "index,OBIS,attribute" with what to do with it (typeCommand 1:
    /// read an attribute, 0: a method; signSetParameters 1: write valueUanParameters, 2: call a
    /// method with valueUanParameters, 3: an action with matodParameters) and the selective access.
    /// </summary>
    public class stCommand
    {
        public string sCommand;
        public int typeCommand;
        public int signSetParameters;
        public string valueUanParameters;
        public string matodParameters;
        public string typeSelectiveAccess = "00";
        public string structSelectiveRead;

        public static stCommand createStCommand(string sCommand, int typeCommand)
        {
            return new stCommand { sCommand = sCommand, typeCommand = typeCommand };
        }
    }
}
