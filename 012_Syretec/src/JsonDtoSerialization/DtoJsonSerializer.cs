/*
 * Serializes any object to JSON with camel-cased property names, so a property UserName is written
 * as "userName".
 */
using Syretec.PaD.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace JsonDtoSerialization
{
    class DtoJsonSerializer : IDtoSerializationService
    {
        public string Serialize<T>(T obj)
        {
            return JsonConvert.SerializeObject(obj, new JsonSerializerSettings()
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            });
        }
    }
}
