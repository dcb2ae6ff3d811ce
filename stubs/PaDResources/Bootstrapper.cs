// Stand-in for the start-up hook that PaD's (012) hidden-string runtime calls before any of its
// strings is read; with no such runtime here there is nothing to start.
namespace Bootstrap
{
    internal static class Bootstrapper
    {
        public static void Touch()
        {
        }
    }
}
