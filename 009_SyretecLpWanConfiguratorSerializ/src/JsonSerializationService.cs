/*
 * Turns T to and from JSON with Json.NET's default settings, so no type names are written and
 * property names keep their C# casing.
 */
using Newtonsoft.Json;

namespace Syretec.LpWan.Configurator.Serialization
{
    public class JsonSerializationService<T> : ISerializationService<T> where T : new()
    {
        public T Deserialize(string src)
        {
            return JsonConvert.DeserializeObject<T>(src);
        }

        public string Serialize(T data)
        {
            return JsonConvert.SerializeObject(data);
        }
    }
}
