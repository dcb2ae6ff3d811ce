/*
 * Converts a T to and from JSON with camel-cased property names.
 */
using Syretec.PaD.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace TypedDtoSerialization
{
    class TypedDtoSerializer<T> : IDtoSerializationService<T> where T : new()
    {
        public string Serialize(T obj)
        {
            return JsonConvert.SerializeObject(obj, new JsonSerializerSettings()
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            });
        }

        /// <summary>
        /// Uses the same camel-case settings as Serialize, so text it produced reads back into a T
        /// with matching property names.
        /// </summary>
        public T Deserialize(string s)
        {
            return JsonConvert.DeserializeObject<T>(s, new JsonSerializerSettings()
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            });
        }
    }
}
