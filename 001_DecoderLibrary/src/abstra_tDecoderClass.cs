/*
 * Declares the abstract contract a decoder subclass must implement. It chooses a dgDecoderMetod
 * and a name string from a string key plus a request type, and builds string-keyed name and
 * decoder dictionaries in plain and ToMetod sets.
 */
using System;
using System.Collections.Generic;
using DefinitionLibrary;

namespace DecoderLibrary
{
    public  abstract class abstraсtDecoderClass
    {

        public abstract dgDecoderMetod metodDecoder(String x, int typeRequest);

        public abstract String metodNameParametersToMetod(String x, int typeRequest);

        public abstract Dictionary<String, String> createdictayNameParameters();
        public abstract Dictionary<String, dgDecoderMetod> createDictayDecoderMetod();
       

        public abstract Dictionary<String, String> createdictayNameParametersToMetod();
        public abstract Dictionary<String, dgDecoderMetod> createDictayDecoderMetodToMetod();


        public abstract void createAllDictionary();

       


    }
}
