/*
 * Chooses the app's first page at startup from saved preferences and the stored user, and fixes
 * the theme on Android. When the saved flags and a complete user are all present, the user is
 * copied into Settings and the saved QR-or-card choice picks the page. Otherwise the app opens on
 * the login page.
 */
using VirtualCard.Helpers;
using VirtualCard.Models;
using VirtualCard.Pages.Views;
using VirtualCard.Services;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace VirtualCard
{
    public partial class App : Application
    {
        public static readonly bool IsAndroid = DeviceInfo.Platform == DevicePlatform.Android;
        public static readonly bool IsPhone = DeviceInfo.Idiom == DeviceIdiom.Phone;
        /// <summary>
        /// Width in device-independent units, not pixels: 1080 px at density 2.75 gives about
        /// 392.7.
        /// </summary>
        public static readonly double ScreenWidth = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
        public static readonly double ScreenHeight = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density;
        public App()
        {
            InitializeComponent();

            //Data check
            bool Saved = Preferences.Get("Saved", false);
            bool IsUserChoise = Preferences.Get("IsUserChoise", false);
            UserModel user = SaveService.GetUser();

            //Setup content
            if (Saved && IsUserChoise && !UserModel.NotHaveAllInfo(user))
            {
                // Settings is filled before MainPage is built, so the page constructors can
                // already read the user and both login flags.
                Settings.UserModel = user;
                Settings.IsLoginRequired = true;
                Settings.NeedNavigateToLogin = true;

                //Selected QrCode or Card
                var IsQrCodeSelected = Preferences.Get("IsQrCodeSelected", false);

                // With no stored choice, Get falls back to false, so the card page is the default.
                if (IsQrCodeSelected)
                {
                    MainPage = new NavigationPage(new QrcodePage());
                }
                else
                {
                    MainPage = new NavigationPage(new VirtualCardPage());
                }
            }
            else
            {
                // Reached if either flag is false or UserModel.NotHaveAllInfo reports missing data
                // for the user.
                MainPage = new NavigationPage(new LoginPage());
            }

            //Theme
            if (IsAndroid)
            {
                // Only Android is pinned to the light theme; other platforms keep their default.
                Application.Current.UserAppTheme = AppTheme.Light;
            }
        }
    }
}
