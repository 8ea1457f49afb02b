/*
 * Lets the user replace the password stored in Settings.UserModel. Each entry's TextChanged
 * handler copies its text into a private field. Either the button or the last entry's Completed
 * event runs ChangePasswordAsync, which shows loading, checks the input with CanChangePassword,
 * sends the new password to the chpwd endpoint, and on success saves the updated user and pops the
 * page. Colors are recomputed from the background each time the page appears.
 */
using CommunityToolkit.Maui.Core.Extensions;
using Microsoft.Extensions.DependencyInjection;
using VirtualCard.Helpers;
using VirtualCard.Helpers.Extensions;
using VirtualCard.Models.Http.Request;
using VirtualCard.Services;
using VirtualCard.Services.Interfaces;
using Texts = VirtualCard.Resources.Texts.Texts;

namespace VirtualCard.Pages.Views;
public partial class ChangePasswordPage : Base.BasePage
{
    /// <summary>
    /// Both the button and the repeat entry's Completed event can start a change, so a second
    /// trigger while one is running returns at once; the finally block always clears the flag.
    /// </summary>
    private bool isBusy = false;

    /// <summary>
    /// These fields hold the latest text of each entry and are set only by the TextChanged
    /// handlers, so they stay null until the user types.
    /// </summary>
    private string oldPassword;
    private string newPassword;
    private string newPasswordRepeat;

    public ChangePasswordPage()
    {
        InitializeComponent();
    }

    private async Task ChangePasswordAsync()
    {
        if (isBusy) return;
        isBusy = true;

        try
        {
            await LoadingAsync(Texts.Loading_Generic);

            // Validation runs after the loading indicator appears; returning here still passes
            // through finally, so loading stops and isBusy is cleared.
            if (!CanChangePassword())
            {
                return;
            }

            var networkService = ServicesHelper.Current.GetService<INetworkService>();

            Dictionary<string, string> body = new()
            {
                { "clave", newPassword }
            };

            Models.Http.Response.ChangePasswordResponse response = await networkService.Get<Models.Http.Response.ChangePasswordResponse, Dictionary<string, string>>(body, Helpers.Enums.Endpoints.chpwd, false);

            // A non-empty msg is treated as a failure and shown as-is; a null response or an empty
            // msg falls through as success.
            if (!string.IsNullOrEmpty(response?.msg))
            {
                ShowError(response.msg);
                return;
            }

            // The local copy changes only after the server accepts, so later old-password checks
            // compare against the new value.
            Settings.UserModel.Pass = newPassword;
            Settings.UserModel.MustChangePassword = false;
            SaveService.SaveUser(Settings.UserModel);

            await ShowPopup(Texts.ChangedPassword);
            await Navigation.PopAsync(false);
        }
        catch (Exception ex)
        {
            // Any exception from loading, the request or saving is shown as its message instead of
            // escaping into the async void handlers that call this method.
            ShowError(ex.Message);
        }
        finally
        {
            isBusy = false;
            StopLoading();
        }
    }

    private bool CanChangePassword()
    {
        // Checks run in this order and stop at the first failure with its own error: connectivity,
        // empty fields, old password matches, new differs from old, repeat matches new. For
        // example, old "a", new "a", repeat "b" fails on old and new being the same and never
        // reaches the repeat check.
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            ShowError(Texts.Error_DeviceOffline);
            return false;
        }

        if (string.IsNullOrEmpty(oldPassword) ||
            string.IsNullOrEmpty(newPassword) ||
            string.IsNullOrEmpty(newPasswordRepeat))
        {
            ShowError(Texts.Error_AllFieldsNotFilled);
            return false;
        }

        // The old password is checked locally against the stored Pass, not by the server.
        if (!Settings.UserModel.Pass.Equals(oldPassword))
        {
            ShowError(Texts.Error_OldPasswordNotCorrect);
            return false;
        }

        if (Settings.UserModel.Pass.Equals(newPassword))
        {
            ShowError(Texts.Error_SameOldAndNew);
            return false;
        }

        if (!newPassword.Equals(newPasswordRepeat))
        {
            ShowError(Texts.Error_NewAndRepeatAreDifferent);
            return false;
        }

        return true;
    }

    private void RefreshPageStyle()
    {
        // On a dark background, text and borders are white; otherwise text uses #333333 and the
        // frame stroke uses DimGray.
        bool darkBackground = Color.FromArgb(BackgroundColorLightHex).IsDarkForTheEye();
        var color = darkBackground ? Colors.White : Color.FromArgb("#333333");

        BackButton.TextColor = color;

        MainFrame.Stroke = darkBackground ? Colors.White : Colors.DimGray;

        ChangePassTitle.TextColor = color;

        CurrentPassIcon.TextColor = color;
        CurrentPassEntry.TextColor = color;
        ShowCurrentPassIcon.TextColor = color;
        NewPasswordIcon.TextColor = color;
        NewPasswordEntry.TextColor = color;
        ShowNewPassIcon.TextColor = color;
        RepeatNewPassIcon.TextColor = color;
        RepeatNewPassEntry.TextColor = color;
        ShowRepeatnewPassIcon.TextColor = color;
        ChangePassButton.TextColor = color;
        ChangePassButton.BorderColor = color;
    }

    private void UnfocusEntries(object sender, TappedEventArgs e)
    {
        // Para cerrar teclado al hacer tap fuera de los entries

        CurrentPassEntry.IsEnabled = false;
        NewPasswordEntry.IsEnabled = false;
        RepeatNewPassEntry.IsEnabled = false;

        // All three entries are disabled before any is re-enabled, so none keeps focus.
        CurrentPassEntry.IsEnabled = true;
        NewPasswordEntry.IsEnabled = true;
        RepeatNewPassEntry.IsEnabled = true;
    }

    private void CurrentPassEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        oldPassword = e.NewTextValue;
        ShowCurrentPassIcon.IsVisible = !string.IsNullOrEmpty(oldPassword);
    }
    private void NewPasswordEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        newPassword = e.NewTextValue;
        ShowNewPassIcon.IsVisible = !string.IsNullOrEmpty(newPassword);
    }
    private void RepeatNewPassEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        newPasswordRepeat = e.NewTextValue;
        ShowRepeatnewPassIcon.IsVisible = !string.IsNullOrEmpty(newPasswordRepeat);
    }

    private void ShowCurrentPassword_Tapped(object sender, TappedEventArgs e)
    {
        // The icon text is picked from the new IsPassword value, so it always matches whether the
        // text is now masked.
        CurrentPassEntry.IsPassword = !CurrentPassEntry.IsPassword;
        ShowCurrentPassIcon.Text = CurrentPassEntry.IsPassword ? "\uF06E" : "\uF070";
    }
    private void ShowNewPassword_Tapped(object sender, TappedEventArgs e)
    {
        NewPasswordEntry.IsPassword = !NewPasswordEntry.IsPassword;
        ShowNewPassIcon.Text = NewPasswordEntry.IsPassword ? "\uF06E" : "\uF070";
    }
    private void ShowRepeatNewPassword_Tapped(object sender, TappedEventArgs e)
    {
        RepeatNewPassEntry.IsPassword = !RepeatNewPassEntry.IsPassword;
        ShowRepeatnewPassIcon.Text = RepeatNewPassEntry.IsPassword ? "\uF06E" : "\uF070";
    }

    private void CurrentPassEntry_Completed(object sender, EventArgs e)
    {
        // Completed moves focus from the current entry to the new one, then to the repeat entry,
        // whose Completed submits.
        NewPasswordEntry.Focus();
    }

    private void NewPasswordEntry_Completed(object sender, EventArgs e)
    {
        RepeatNewPassEntry.Focus();
    }

    private async void RepeatNewPassEntry_Completed(object sender, EventArgs e)
    {
        await ChangePasswordAsync();
    }

    private async void ChangePasswordButton_Clicked(object sender, EventArgs e)
    {
        // ReSharper disable once AsyncVoidMethod
        await ChangePasswordAsync();
    }

    #region OVERRIDES

    /// <summary>
    /// Lo primero que se ejecuta al volver a la página
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Styling is applied before FadeOn so the page fades in already colored.
        RefreshPageStyle();
        await FadeOn();
    }

    /// <summary>
    /// Atrás del sistema
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        // Returning true marks the system back press as handled. The pop is not awaited because
        // this override must return at once, and unlike GoBack it skips the fade-out.
        _ = Navigation.PopAsync(false);
        return true;
    }
    #endregion

    private async void GoBack(object sender, TappedEventArgs e)
    {
        // ReSharper disable once AsyncVoidMethod
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // The click effect, fade-out and pop are awaited in turn, so each animation finishes
            // before the page leaves.
            await (sender as View).ClickEffect(0.95);
            await FadeOff();
            await Navigation.PopAsync(false);
        });
    }
}
