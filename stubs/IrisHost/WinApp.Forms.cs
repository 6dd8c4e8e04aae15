// Stand-in for the Iris desktop program's assembly WinApp.Forms: only the program options that the
// console helper reads.
namespace WinApp.Forms
{
    public static class AppConfig
    {
        public static class GlobalOptions
        {
            /// <summary>The stand-in has no Windows sign-on of its own: single sign-on is off.</summary>
            public static bool SingleSignOn => false;
        }
    }
}
