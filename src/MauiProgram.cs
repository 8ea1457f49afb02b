using VirtualCard.Services;
using VirtualCard.Services.Interfaces;
using CommunityToolkit.Maui;
using SkiaSharp.Views.Maui.Controls.Hosting;
using ZXing.Net.Maui.Controls;
#if IOS
using UIKit;
#endif
namespace VirtualCard
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder
                .UseMauiApp<App>()
                .UseSkiaSharp()
                .UseBarcodeReader()
                .UseMauiCommunityToolkit()
                .ConfigureFonts(fonts =>
                {
                    fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                    fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                    fonts.AddFont("Montserrat-ExtraLight.ttf", "ExtraLight");
                    fonts.AddFont("Montserrat-Light.ttf", "Light");
                    fonts.AddFont("Montserrat-Medium.ttf", "Medium");
                    fonts.AddFont("Montserrat-SemiBold.ttf", "SemiBold");
                    fonts.AddFont("fa-solid-900.ttf", "FABrands");
                });

            builder.Services.AddSingleton<INetworkService, NetworkService>();
            builder.Services.AddSingleton<ILoginService, LoginService>();
            builder.Services.AddTransient<IBluetoothService, BluetoothService>();

            return builder.Build();
        }
    }
}
