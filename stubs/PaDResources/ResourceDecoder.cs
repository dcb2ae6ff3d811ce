// Stand-in for the hidden-string table of PaD (012): the decoder and its data are not in the
// project. It returns a visible placeholder made from the offset, never a text, and decodes nothing.
namespace Resources
{
    internal static class ResourceDecoder
    {
        public static string ReadStringAt(int offset) => "<string " + offset + ">";
    }
}
