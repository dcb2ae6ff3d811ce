namespace Syretec.PaD.Services
{
    /// <summary>
    /// The type lives on the interface, so one instance serializes one DTO type, and new() lets
    /// Deserialize create it.
    /// </summary>
    public interface IDtoSerializationService<T> where T : new()
    {
        string Serialize(T data);
        T Deserialize(string src);
    }
    
    // я не знаю почему, но если сделать параметром на метод Serialize то Newtonsoft.Json все сериализует к белебеню (без полей)
    public interface IDtoSerializationService
    {
        string Serialize<T>(T data);
    }
}
