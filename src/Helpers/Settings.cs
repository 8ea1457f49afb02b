/*
 * Holds app-wide mutable state in static fields, plus string keys for user and login data. Most
 * keys equal their constant's name through nameof, so renaming such a constant changes the key
 * text. IsAutoLogin and IsBiometricsEnabled use literal strings instead, so their keys differ from
 * the constant names and survive renames. CurrentPage reads the page on top of the main navigation
 * stack, which PermissionsHelper uses to show alerts.
 */
using System.Runtime.CompilerServices;
using VirtualCard.Models;
using VirtualCard.Pages.Views.Base;

namespace VirtualCard.Helpers;

#nullable disable annotations

public static class Settings
{
    public static bool IsShowingMessage = false;

    public static UserModel UserModel;

    public const string UserHost = nameof(UserHost);

    public const string UserUser = nameof(UserUser);

    public const string UserPass = nameof(UserPass);

    public const string UserName = nameof(UserName);

    public const string CardId = nameof(CardId);

    public const string HasOffline = nameof(HasOffline);

    public const string CanChangePass = nameof(CanChangePass);

    public const string UserLogo = nameof(UserLogo);

    public const string UserColor = nameof(UserColor);

    public const string UserHaveLogo = nameof(UserHaveLogo);

    public const string UserHaveColor = nameof(UserHaveColor);

    public const string IsNetOne = nameof(IsNetOne);

    /// <summary>
    /// Key text is "Saved", not the constant's name, so lookups must go through this constant.
    /// </summary>
    public const string IsAutoLogin = "Saved";

    public const string IsBiometricsEnabled = "BiometricsEnabled";

    public const string IsUserChoise = nameof(IsUserChoise);

    public const string IsVirtualCardSelected = nameof(IsVirtualCardSelected);

    public const string IsQrCodeSelected = nameof(IsQrCodeSelected);

    public static bool IsLoginRequired;

    public static bool IsLoginPageAutoLoginEnabled;

    public static bool NeedNavigateToLogin { get; set; }

    public static bool NeedShowNeedChangePasswordMessage = false;

    /// <summary>
    /// A null application gives null, but a MainPage that is not a NavigationPage, or a top page
    /// not deriving from BasePage, throws InvalidCastException.
    /// </summary>
    public static BasePage CurrentPage => (BasePage)(((NavigationPage)Application.Current?.MainPage)?.CurrentPage);

    public static string ColorBackground = string.Empty;
    public static string LogoLogo = string.Empty;
}
