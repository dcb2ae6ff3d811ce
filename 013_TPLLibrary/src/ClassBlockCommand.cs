/*
 * Holds one numbered block of command strings, a passive session identifier and a command count;
 * the private constructor means instances come only from createClassBlockCommand.
 */
using System.Collections.Generic;

namespace TPLLibrary
{
    public class ClassBlockCommand
    {
        public List<string> listString { get; }

        public int numberBlock { get; }

        public int identPassivDayRasp { get; set; }

        public int numberCommand { get; set; }


        private ClassBlockCommand( int numberBlock, List<string> listString )
        {
            // The list is stored by reference and numberCommand is read from its count once, so
            // later list changes don't update it.
            this.listString = listString;
            this.numberBlock = numberBlock;
            numberCommand = listString.Count;
        }


        public static ClassBlockCommand createClassBlockCommand( int numberBlock, List<string> listString )
        {
            ClassBlockCommand classBlockCommand = new ClassBlockCommand( numberBlock, listString );

            return classBlockCommand;
        }


    }
}
