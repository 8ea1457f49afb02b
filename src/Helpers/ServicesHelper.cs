/*
 * Gives static access to the app's dependency injection container through the running MAUI
 * application's Services.
 */
using Microsoft.Extensions.DependencyInjection;

namespace VirtualCard.Helpers;

public static class ServicesHelper
{
    /// <summary>
    /// This GetService extension returns default when the service is not registered.
    /// </summary>
    public static TService GetService<TService>() => Current.GetService<TService>();

    public static IServiceProvider Current
    {
        get
        {
#pragma warning disable CS8603, CS8604
            return Microsoft.Maui.IPlatformApplication.Current.Services;
#pragma warning restore CS8603, CS8604
        }
    }
}
