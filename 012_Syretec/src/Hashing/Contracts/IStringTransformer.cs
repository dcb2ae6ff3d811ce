/*
 * Contract that maps one string to another through a single Transform method.
 */
namespace Hashing.Contracts
{
    internal interface IStringTransformer
    {
        string Transform(string data);
    }
}
