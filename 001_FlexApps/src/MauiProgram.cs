using Microsoft.Extensions.Configuration;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.LifecycleEvents;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Controls.Hosting;
using ZXing.Net.Maui.Controls;
using Flex.Apps.Managers;

#if ANDROID
using Android.Runtime;
#endif

namespace Flex.Apps;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        MauiAppBuilder builder = MauiApp.CreateBuilder()
                               .UseMauiApp<App>()
                               .UseBarcodeReader()
                               .ConfigureFonts(fonts => 
        {
            fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
            fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
        });

        builder.Services.AddHybridWebView();

        return builder.Build();
    }
}
