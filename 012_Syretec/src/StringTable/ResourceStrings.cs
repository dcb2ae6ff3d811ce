using System.Runtime.CompilerServices;
namespace StringTable
{
    internal class ResourceStrings
    {
        public static string TitleText;

        public static string CaptionText;

        public static string FooterText;

        public static string MessageText;

        public static string ButtonOkText;

        public static string ButtonCancelText;

        public static string ErrorHeaderText;

        public static string WarningText;

        public static string InfoText;

        public static string HelpText;

        private static ResourceStrings instance;

        /// <summary>
        /// Instances carry no state of their own; every text lives in the static fields.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ResourceStrings()
        {
            Bootstrap.Bootstrapper.Touch();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsInstanceNull()
        {
            return instance == null;
        }

        /// <summary>
        /// Runs once, before first use of any static member, so all ten texts load together; if any
        /// read throws, every later access to this type throws TypeInitializationException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static ResourceStrings()
        {
            Bootstrap.Bootstrapper.Touch();
            // Each text is read at its own fixed offset, in rising order; the offsets are tied to
            // the embedded resource data, so changing that data means updating these numbers.
            TitleText = Resources.ResourceDecoder.ReadStringAt(7746);
            CaptionText = Resources.ResourceDecoder.ReadStringAt(7800);
            FooterText = Resources.ResourceDecoder.ReadStringAt(7856);
            MessageText = Resources.ResourceDecoder.ReadStringAt(7910);
            ButtonOkText = Resources.ResourceDecoder.ReadStringAt(7960);
            ButtonCancelText = Resources.ResourceDecoder.ReadStringAt(8000);
            ErrorHeaderText = Resources.ResourceDecoder.ReadStringAt(8056);
            WarningText = Resources.ResourceDecoder.ReadStringAt(8096);
            InfoText = Resources.ResourceDecoder.ReadStringAt(8126);
            HelpText = Resources.ResourceDecoder.ReadStringAt(8162);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static ResourceStrings GetInstance()
        {
            return instance;
        }
    }
}
