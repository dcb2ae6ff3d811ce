/*
 * Pulls a 32-character value out of a spaced hex response, returning an empty string when the
 * E6E700 marker, the "61" tag after it or "AA128010" is missing.
 */
using System;
using DefinitionLibrary;

namespace DecoderLibrary
{
    public class DecoderClassAssociation
    {
        public static string association48(string answer)
        {
            int lenght = 0;
            answer = answer.Replace(" ", "");
            try
            {   
                //check for errors and presence of the key value
                lenght = answer.IndexOf("E6E700");
                if (lenght < 0) 
                { 
                    return string.Empty; 
                }


                if (answer.Substring(lenght+6, 2) != "61")
                {
                    return string.Empty;
                }
               

                int search = -1;
                // The search runs from the start of the answer, not from the marker, and Substring
                // throws if fewer than 32 characters follow.
                search = answer.IndexOf("AA128010");

                if (search < 0)
                {
                    return string.Empty;
                }
              
                return answer.Substring(search + 8, 32);
            }
            catch
            {
                return string.Empty;
            }

        }
    }
}
