/*
 * Holds a user's login credentials plus profile and branding flags, with static helpers that check
 * required values and copy a login response into the model. FillUserModel changes and returns the
 * same instance it receives. A valid colour stored in preferences wins over the server's colour,
 * and a stored logo turns on the personal logo and loads the company name.
 */
using VirtualCard.Models.Http.Response;

namespace VirtualCard.Models;

public class UserModel
{
    public string User;
    public string Host;
    public string Pass;
    public string Name { get; set; }
    public string IdCard { get; set; }

    public bool MustChangePassword { get; set; }

    public bool HasOffline { get; set; }

    public bool CanChangePassword { get; set; }

    public bool HasPersonalLogo { get; set; }

    public bool HasPersonalColor { get; set; }

    public string PersonalLogo { get; set; }

    public string PersonalColor { get; set; }

    public string CompanyName { get; set; }

    public static bool FieldsAreEmpty(string host, string user, string pass)
    {
        return string.IsNullOrEmpty(host) || string.IsNullOrEmpty(user) || string.IsNullOrEmpty(pass);
    }

    /// <summary>
    /// Unlike FieldsAreEmpty, this also needs Name and IdCard, which only FillUserModel sets, so a
    /// model holding just credentials counts as incomplete.
    /// </summary>
    public static bool NotHaveAllInfo(UserModel userModel)
    {
        return string.IsNullOrEmpty(userModel.Host) || string.IsNullOrEmpty(userModel.User) || string.IsNullOrEmpty(userModel.Pass) || string.IsNullOrEmpty(userModel.Name) || string.IsNullOrEmpty(userModel.IdCard);
    }

    public static UserModel FillUserModel(LoginResponse loginResponse, UserModel user)
    {
        user.Name = loginResponse.nombre;
        user.IdCard = loginResponse.card;
        user.MustChangePassword = loginResponse.changePassword;

        // Each flag is true only when the funciones collection contains that exact string.
        user.CanChangePassword = loginResponse.funciones.Contains("changePassword");

        user.HasOffline = loginResponse.funciones.Contains("offline");

        // Gestión de colores personalizados.
        string tempColor = Preferences.Get("ColorBackgroundTest", string.Empty);
        // The override needs exactly seven characters including a '#', for example "#1A2B3C". It
        // is written back into loginResponse.appColor, so the caller's response object changes as
        // well.
        if (!string.IsNullOrEmpty(tempColor) && tempColor.Contains('#') && tempColor.Length == 7)
        {
            loginResponse.appColor = tempColor;
        }
        user.HasPersonalColor = !string.IsNullOrEmpty(loginResponse.appColor);
        user.PersonalColor = loginResponse.appColor;

        // Gestión de logos corporativos.
        string tempLogo = Preferences.Get("LogoCompany", string.Empty);
        // With no stored logo, HasPersonalLogo, PersonalLogo and CompanyName keep whatever values
        // the passed-in user already had.
        if (!string.IsNullOrEmpty(tempLogo))
        {
            user.HasPersonalLogo = true;
            user.PersonalLogo = tempLogo;

            user.CompanyName = Preferences.Get("CompanyName", string.Empty);
        }

        return user;
    }
}
