/*
 * Converts objects of type T to and from JSON text using Newtonsoft.Json's JsonConvert with its
 * default settings.
 */
using DtoSerialization;
using Newtonsoft.Json;

namespace App.Serialization
{
    internal class JsonSerializerBase<T> : IDtoSerializer<T>
        where T : new()
    {
        public string Serialize(T obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public T Deserialize(string json)
        {
            // A JSON text of the literal null gives default(T).
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
