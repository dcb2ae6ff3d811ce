/*
 * Generic contract converting a T, which needs a parameterless constructor, to and from a string.
 */
namespace DtoSerialization
{
    internal interface IDtoSerializer<T> where T : new()
    {
        string Serialize(T data);
        T Deserialize(string src);
    }
}
