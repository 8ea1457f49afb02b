/*
 * Builds the login request body. It holds the company host and credentials, plus device details
 * that are read once when the request is constructed.
 */
using System.Globalization;

namespace VirtualCard.Models.Http.Request;

public class LoginRequest
{
    public LoginRequest(string host, string user, string pass)
    {
        empresa = host;
        usuario = user;
        clave = pass;
        app_version = VersionTracking.CurrentVersion;
        device_version = DeviceInfo.VersionString;
        // The language is the two-letter code of the UI culture, so a UI culture of "es-AR" gives
        // "es".
        language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        platform = DeviceInfo.Platform.ToString();
    }

    public string empresa { get; set; }

    public string usuario { get; set; }

    public string clave { get; set; }

    public string? app_version { get; set; }

    public string? device_version { get; set; }

    public string? language { get; set; }

    public string? platform { get; set; }
}
