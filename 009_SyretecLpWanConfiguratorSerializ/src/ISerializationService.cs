namespace Syretec.LpWan.Configurator.Serialization
{
    /// <summary>
    /// Turns T into text, and text back into T.
    /// </summary>
    public interface ISerializationService<T>
    {
        string Serialize(T data);

        T Deserialize(string src);
    }
}
