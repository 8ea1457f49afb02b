/*
 * Drives the login screen. The constructor fills the entry fields from stored preferences and
 * secure storage, then wires commands for focus, clearing, the biometric toggle and login. Login
 * checks a fixed sequence: the busy guard, empty fields, an optional biometric prompt, the login
 * service, then a forced password change. It then picks the next page from stored choice
 * preferences. Every navigation helper stops the page's loading overlay and fades the page out
 * before pushing. IsBusy from the base class keeps a second tap from starting a parallel login.
 */
using System.Windows.Input;
using VirtualCard.Helpers;
using VirtualCard.Models;
using VirtualCard.Pages.Views.Base;
using VirtualCard.Services.Interfaces;
using Preferences = Microsoft.Maui.Storage.Preferences;
using Texts = VirtualCard.Resources.Texts.Texts;
using VirtualCard.Services;
using VirtualCard.Pages.Views;

namespace VirtualCard.Pages.ViewModels;

public class LoginViewModel : BaseViewModel
{
    #region Private Fields ----------
    private VirtualCardPage virtualCardPage;
    /// <summary>
    /// Resolved when the field is initialised, before the constructor body runs.
    /// </summary>
    private readonly ILoginService loginService = ServicesHelper.GetService<ILoginService>();
    private string host = string.Empty;
    private string user = string.Empty;
    private string pass = string.Empty;
    private string biometricColour;
    private bool isBiometricsEnabled;
    #endregion

    #region Public Fields ----------
    public bool Saved { get; set; }

    public string Host
    {
        get => host;
        set
        {
            host = value;
            OnPropertyChanged(nameof(Host));
        }
    }

    public string User
    {
        get => user;
        set
        {
            user = value;
            OnPropertyChanged(nameof(User));
        }
    }

    public string Pass
    {
        get => pass;
        set
        {
            pass = value;
            OnPropertyChanged(nameof(Pass));
        }
    }

    public string BiometricColour
    {
        get => biometricColour;
        set
        {
            biometricColour = value;
            OnPropertyChanged(nameof(BiometricColour));
        }
    }

    public bool IsBiometricsEnabled
    {
        get => isBiometricsEnabled;
        set
        {
            isBiometricsEnabled = value;
            OnPropertyChanged(nameof(IsBiometricsEnabled));
        }
    }
    #endregion

    #region Interface Methods ------
    public ICommand FocusNextEntryCommand { get; set; }
    public ICommand ClearTextCommand { get; set; }
    public ICommand SetBiometricCommand { get; set; }
    public ICommand LoginCommand { get; set; }
    #endregion

    #region Constructors -----------
    public LoginViewModel(BasePage page, bool isSaved) : base(page)
    {
        #region Entry Properties
        Saved = isSaved;
        // Host is always restored, while user and password are restored only when Saved is true.
        Host = Preferences.Get("UserHost", string.Empty);
        User = Saved ? Preferences.Get("UserUser", string.Empty) : string.Empty;
        // Blocks the constructor until the secure storage read completes. A null result becomes an
        // empty string.
        Pass = Saved ? SecureStorage.GetAsync("UserPass").GetAwaiter().GetResult() ?? string.Empty : string.Empty;
        IsBiometricsEnabled = Preferences.Get("BiometricsEnabled", false);
        // Green when biometrics are on. Otherwise the colour is white on a dark page background
        // and dark grey on a light one. The same choice is repeated in SetBiometricCommand.
        BiometricColour = IsBiometricsEnabled
            ? "#50C878"
            : Page.IsDarkBackground
            ? "#FFFFFF"
            : "#333333";
        #endregion

        #region Interface Methods
        FocusNextEntryCommand = new Command<Entry>((entry) => entry.Focus());

        ClearTextCommand = new Command<Entry>((entry) =>
        {
            entry.Text = string.Empty;
            entry.Focus();
        });

        SetBiometricCommand = new Command(async () =>
        {
            // The toggle requires a successful biometric check. A failed check leaves the setting
            // and colour unchanged.
            var isAuthenticate = await BiometricService.AuthenticateAsync();

            if (!isAuthenticate)
                return;

            IsBiometricsEnabled = !IsBiometricsEnabled;

            BiometricColour = IsBiometricsEnabled
                ? "#50C878"
                : Page.IsDarkBackground
                ? "#FFFFFF"
                : "#333333";

            // Persisted so the next construction reads it back into IsBiometricsEnabled.
            Preferences.Set("BiometricsEnabled", IsBiometricsEnabled);
        });

        LoginCommand = new Command(async () => await Login());
        #endregion
    }
    #endregion

    #region Private Methods ---------
    async Task Login()
    {
        // Drops repeated taps while a login is still running.
        if (IsBusy)
            return;

        IsBusy = true;

        try
        {
            await Page.LoadingAsync(Texts.LoadingText_Login);

            // Returning from inside the try still runs the finally block, so the overlay stops and
            // IsBusy resets.
            if (FieldsAreEmpty())
                return;

            // When enabled, the biometric prompt comes after the empty-field check and before any
            // call to the service.
            if (IsBiometricsEnabled)
            {
                Page.UpdateLoadingText(Texts.LoadingText_Biometrics);

                var isAuthenticate = await BiometricService.AuthenticateAsync();

                if (!isAuthenticate)
                    return;
            }

            var userModel = new UserModel
            {
                User = User,
                Pass = Pass,
                Host = Host
            };

            var isLogin = await loginService.LoginUser(userModel, true);

            if (!isLogin)
                return;

            // NeedNewPassword reads Settings.UserModel rather than this model's own fields.
            if (await NeedNewPassword())
                return;

            // If IsUserChoise is false, login goes to the clock type page. If it is true,
            // IsQrCodeSelected picks the QR code page or the virtual card page.
            if (Preferences.Get("IsUserChoise", false))
            {
                if (Preferences.Get("IsQrCodeSelected", false))
                    await NavigateToQrCode();
                else
                    await NavigateToVirtualCard();
            }
            else
                await NavigateToClockTypePage();

            // When credentials are not saved, user and password are cleared after navigating, so
            // returning shows empty entries while Host stays.
            if (!Saved)
            {
                User = string.Empty;
                Pass = string.Empty;
            }
        }
        catch (Exception ex)
        {
            // Any exception in the sequence surfaces only as its message in the error popup.
            Page.ShowError(ex.Message);
        }
        finally
        {
            Page.StopLoading();
            IsBusy = false;
        }
    }

    public async Task NavigateToClockTypePage()
    {
        // Stopping the overlay before the fade keeps it off the transition. The finally block in
        // Login stops it again harmlessly.
        Page.StopLoading();
        await Page.FadeOff();
        await Page.Navigation.PushAsync(new ClockTypePage(), false);
    }

    public async Task NavigateToVirtualCard()
    {
        Page.StopLoading();
        await Page.FadeOff();
        // Reuses the cached page and creates one only if none exists yet.
        await Page.Navigation.PushAsync(virtualCardPage ??= new VirtualCardPage(), false);
    }

    public async Task NavigateToQrCode()
    {
        Page.StopLoading();
        await Page.FadeOff();
        await Page.Navigation.PushAsync(new QrcodePage(), false);
    }

    public async Task NavigateToChangePassword()
    {
        Page.StopLoading();
        await Page.FadeOff();
        await Page.Navigation.PushAsync(new ChangePasswordPage(), false);
    }

    /// <summary>
    /// On empty fields it shows the no-credentials error and returns true, which ends Login.
    /// </summary>
    bool FieldsAreEmpty()
    {
        var fieldsAreEmpty = UserModel.FieldsAreEmpty(Host, User, Pass);

        if (fieldsAreEmpty)
        {
            Page.ShowError(Texts.LoginService_NoCredentials);
            return true;
        }

        return false;
    }

    async Task<bool> NeedNewPassword()
    {
        // A stored password of "****" or the MustChangePassword flag sends the user to the
        // change-password page instead of the usual destination.
        var needNewPassword = Settings.UserModel.Pass.Equals("****")
            || Settings.UserModel.MustChangePassword;

        if (!needNewPassword)
            return false;

        await NavigateToChangePassword();
        return true;
    }

    /// <summary>
    /// On Android a fresh VirtualCardPage replaces the cached one each time this runs, so the next
    /// navigation pushes a new instance.
    /// </summary>
    public void OnAppearing()
    {
        if (App.IsAndroid)
            virtualCardPage = new();
    }
    #endregion
}
