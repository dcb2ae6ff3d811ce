/*
 * Round-trips T through JSON, using one settings object in both directions so that Serialize
 * output reads back correctly.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Syretec.LpWan.Configurator.Serialization
{
    public class JsonWithTypeNamesSerializationService<T> : ISerializationService<T> where T : new()
    {
        /// <summary>
        /// Auto writes a $type entry only where an object's runtime type differs from its declared
        /// type, and property names are written in camelCase.
        /// </summary>
        private readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ContractResolver = new DefaultContractResolver
            {
                NamingStrategy = new CamelCaseNamingStrategy()
            }
        };
        public T Deserialize(string src)
        {
            return JsonConvert.DeserializeObject<T>(src, _settings);
        }

        public string Serialize(T data)
        {
            return JsonConvert.SerializeObject(data, _settings);
        }
    }
}
