// The Resource class that Xamarin.Android's build would generate from the files under Resources/.

namespace VisionExchangeApp
{
    [System.CodeDom.Compiler.GeneratedCode("Xamarin.Android.Build.Tasks", "1.0.0.0")]
    public partial class Resource
    {
        public partial class Layout
        {
            public const int Tabbar = 2130903040;
            public const int Toolbar = 2130903041;
        }

        public partial class Style
        {
            public const int MyTheme_Splash = 2131099648;
            public const int SplashTheme = 2131099649;
        }
    }
}
