/*
 * Static helpers that turn command strings into numbered ClassBlockCommand blocks and then join
 * each block into one string. listBlockCommand cuts a list into fixed-size blocks numbered from 1
 * and can stamp them with a passive session identifier. listBlockStringCommand and
 * listBlockStringCommand20_09 join each block's strings into one string and give every output
 * block the first input block's identifier. listCommandFor20_09 separately rewrites '$'-separated
 * lines, putting a header before each run of lines that share a number.
 */
using System.Collections.Generic;

namespace TPLLibrary
{
    public class ClassBasicFunction
    {

        /// <summary>
        /// Разделить строки на блоки.
        /// </summary>
        /// <param name="list"> Команды </param>
        /// <param name="lenBlock"> Длина блока </param>
        /// <returns></returns>
        public static List<ClassBlockCommand> listBlockCommand( List<string> list, int lenBlock )
        {
            List<ClassBlockCommand> blockCommands = new List<ClassBlockCommand>();

            // A non-positive length returns an empty list at once; with zero the loop below would
            // never end.
            if ( lenBlock <= 0 )
            {
                return blockCommands;
            }

            // listString is the caller's list itself, not a copy, so RemoveRange takes each full
            // block out of it; on return the caller's list holds only the last partial block's
            // strings.
            List<string> listString = list;
            int sizeList = listString.Count;
            int numberBlock = 1;
            // Each pass takes one full block if enough strings remain, then emits any shorter
            // remainder as the final block and stops. With 7 strings and length 3 this gives
            // blocks 1 and 2 of three strings and block 3 of one; with 6 strings block 3 is empty,
            // and an empty input yields a single empty block 1.
            while ( sizeList >= 0 )
            {

                if ( sizeList - lenBlock >= 0 )
                {
                    List<string> listString1 = new List<string>();

                    for ( int i = 0 ; i < lenBlock ; i++ )
                    {
                        listString1.Add( listString[i] );
                    }

                    ClassBlockCommand classBlockCommand = ClassBlockCommand.createClassBlockCommand( numberBlock, listString1 );

                    blockCommands.Add( classBlockCommand );

                    numberBlock += 1;
                    listString.RemoveRange( 0, lenBlock );
                    sizeList = listString.Count;
                }
                if ( sizeList - lenBlock < 0 )
                {
                    List<string> listString1 = new List<string>();
                    for ( int i = 0 ; i < sizeList ; i++ )
                    {
                        listString1.Add( listString[i] );
                    }

                    ClassBlockCommand classBlockCommand = ClassBlockCommand.createClassBlockCommand( numberBlock, listString1 );

                    blockCommands.Add( classBlockCommand );
                    break;
                }

            }

            return blockCommands;
        }

        /// <summary>
        /// Разделить строки на блоки и присвоить блокам идентификатор пассивной сессии, для последующей проверки.
        /// </summary>
        /// <param name="list"> Команды </param>
        /// <param name="lenBlock"> Длина блока </param>
        /// <param name="identPassivDay"> Идентификатор пассивной сессии </param>
        /// <returns></returns>
        public static List<ClassBlockCommand> listBlockCommand( List<string> list, int lenBlock, int identPassivDay )
        {
            List<ClassBlockCommand> blockCommands = new List<ClassBlockCommand>();

            if ( lenBlock <= 0 )
            {
                return blockCommands;
            }

            List<string> listString = list;
            int sizeList = listString.Count;
            int numberBlock = 1;
            while ( sizeList >= 0 )
            {

                if ( sizeList - lenBlock >= 0 )
                {
                    List<string> listString1 = new List<string>();

                    for ( int i = 0 ; i < lenBlock ; i++ )
                    {
                        listString1.Add( listString[i] );
                    }

                    ClassBlockCommand classBlockCommand = ClassBlockCommand.createClassBlockCommand( numberBlock, listString1 );
                    // The identifier is set only when positive; otherwise the block keeps the
                    // property default of 0.
                    if ( ( identPassivDay > 0 ) )
                    {
                        classBlockCommand.identPassivDayRasp = identPassivDay;
                    }

                    blockCommands.Add( classBlockCommand );

                    numberBlock += 1;
                    listString.RemoveRange( 0, lenBlock );
                    sizeList = listString.Count;
                }
                if ( sizeList - lenBlock < 0 )
                {
                    List<string> listString1 = new List<string>();
                    for ( int i = 0 ; i < sizeList ; i++ )
                    {
                        listString1.Add( listString[i] );
                    }

                    ClassBlockCommand classBlockCommand = ClassBlockCommand.createClassBlockCommand( numberBlock, listString1 );
                    if ( ( identPassivDay > 0 ) )
                    {
                        classBlockCommand.identPassivDayRasp = identPassivDay;
                    }
                    blockCommands.Add( classBlockCommand );
                    break;
                }

            }

            return blockCommands;
        }



        /// <summary>
        /// Создать список команд, для проца 20_09.
        /// Номер идентификатора команды = 01
        /// </summary>
        /// <param name="command"> Команды </param>
        /// <returns></returns>
        public static List<string> listCommandFor20_09( List<string> command )
        {
            List<string> listString = new List<string>();

            // Starting at -1 means the first kept line with a non-negative number always opens a
            // group.
            int numBlockCommand = -1;
            foreach ( string s in command )
            {
                // Each line needs a '$': the decimal group number comes before it and the payload
                // after it. A line without '$' makes ss[1] throw, and text after a second '$' is
                // ignored.
                string[] ss = s.Split( '$' );

                // Lines with an empty number or payload are skipped and do not affect grouping.
                if ( ( !string.IsNullOrEmpty( ss[0] ) ) && ( !string.IsNullOrEmpty( ss[1] ) ) )
                {
                    int numCommand = System.Convert.ToInt32( ss[0] );
                    // Only a change from the previous kept number starts a header, so groups are
                    // runs of consecutive lines: "3$AA","3$BB","4$CC" gives header(3)+"AA", "BB",
                    // header(4)+"CC", and a number that comes back after another gets a second
                    // header.
                    if ( numCommand != numBlockCommand )
                    {
                        numBlockCommand = numCommand;
                        // Header layout: fixed "020211", the group number from intToHex1byte, a
                        // fixed "01", then the value numberIdentifiersOneIdentity derives from the
                        // whole command list and this number, then the payload.
                        string blockCommand = "020211";
                        blockCommand += DefinitionLibrary.BasicClass.intToHex1byte( numBlockCommand );
                        blockCommand += "01";
                        blockCommand += DefinitionLibrary.BasicClass.numberIdentifiersOneIdentity( command, numBlockCommand );
                        blockCommand += ss[1];
                        listString.Add( blockCommand );
                    }
                    else
                    {
                        listString.Add( ss[1] );
                    }
                }
            }

            return listString;
        }


        /// <summary>
        /// Параметры блочных команд в строковую команду.
        /// </summary>
        /// <param name="classBlockCommand"></param>
        /// <returns></returns>
        public static List<ClassBlockCommand> listBlockStringCommand( List<ClassBlockCommand> classBlockCommand )
        {
            List<ClassBlockCommand> blockCommands = new List<ClassBlockCommand>();
            foreach ( ClassBlockCommand c in classBlockCommand )
            {
                string stringCommand = string.Empty;
                // Strings are joined with no separator, so ["AB","CD"] becomes "ABCD".
                foreach ( string s in c.listString )
                {
                    stringCommand += s;
                }

                List<string> listStr = new List<string>();
                // An empty join leaves listStr empty, and the count check below drops that block,
                // so output block numbers can have gaps.
                if ( !string.IsNullOrEmpty( stringCommand ) )
                {
                    listStr.Add( stringCommand );
                }

                ClassBlockCommand classBlockCommand1 = ClassBlockCommand.createClassBlockCommand( c.numberBlock, listStr );
                // Every output block takes the first input block's identifier, not its own; an
                // empty input skips the loop, so index 0 is never read.
                classBlockCommand1.identPassivDayRasp = classBlockCommand[0].identPassivDayRasp;
                if ( classBlockCommand1.listString.Count >= 1 )
                {
                    blockCommands.Add( classBlockCommand1 );
                }
            }


            return blockCommands;

        }


        /// <summary>
        /// Блок строковых команд в строковую команду. Для проца 20_09
        /// Каждой команде блока предшествует разделитель "@"
        /// </summary>
        /// <param name="classBlockCommand"></param>
        /// <returns></returns>
        public static List<ClassBlockCommand> listBlockStringCommand20_09( List<ClassBlockCommand> classBlockCommand )
        {
            List<ClassBlockCommand> blockCommands = new List<ClassBlockCommand>();
            foreach ( ClassBlockCommand c in classBlockCommand )
            {
                string stringCommand = string.Empty;

                foreach ( string s in c.listString )
                {
                    // Each string gets a leading "@", so ["A","B"] becomes "@A@B".
                    stringCommand += "@" + s;
                }

                List<string> listStr = new List<string>();

                // Unlike listBlockStringCommand, the joined string is added even when empty, so
                // each input block yields one output block with one string.
                listStr.Add( stringCommand );

                ClassBlockCommand classBlockCommand1 = ClassBlockCommand.createClassBlockCommand( c.numberBlock, listStr );
                classBlockCommand1.identPassivDayRasp = classBlockCommand[0].identPassivDayRasp;
                blockCommands.Add( classBlockCommand1 );
            }


            return blockCommands;

        }

    }
}
