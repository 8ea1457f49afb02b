/*
 * Logs a user in and reports failure as an error text, which is shown unless needShowError is
 * false. With internet access it posts the credentials to the login endpoint and saves the filled
 * user when the reply carries no message and a card. Otherwise it accepts only credentials equal
 * to a saved user that has offline use, and makes that saved user current. Both paths return null
 * on success, which LoginUser turns into true.
 */
using VirtualCard.Helpers;
using VirtualCard.Helpers.Enums;
using VirtualCard.Models;
using VirtualCard.Models.Http.Request;
using VirtualCard.Models.Http.Response;
using VirtualCard.Resources.Texts;
using VirtualCard.Services.Interfaces;

namespace VirtualCard.Services
{
    public class LoginService : ILoginService
    {
        public async Task<bool> LoginUser(UserModel user, bool needShowError = true)
        {
            // Only NetworkAccess.Internet counts as online; any other access level takes the
            // offline check.
            string error = Connectivity.NetworkAccess == NetworkAccess.Internet
                ? await LoginOnlineAsync(user)
                : LoginOffline(user);

            if (error != null && needShowError) Settings.CurrentPage.ShowError(error);

            return error == null;
        }

        private static async Task<string> LoginOnlineAsync(UserModel user)
        {
            LoginResponse response;

            try
            {
                response = await ServicesHelper.GetService<INetworkService>()
                    .Get<LoginResponse, LoginRequest>(new LoginRequest(user.Host, user.User, user.Pass), Endpoints.login);
            }
            catch (Exception ex)
            {
                // Network, HTTP-status and JSON failures become the generic error text instead of
                // propagating.
                return string.Format(Texts.Error_GenericError, ex.Message);
            }

            string msg = response.msg?.ToString();
            // A server message wins even when a card came back, so the user is not saved.
            if (!string.IsNullOrEmpty(msg)) return msg;
            if (string.IsNullOrEmpty(response.card)) return Texts.Error_UserNotHaveIdCard;

            SaveService.SaveUser(UserModel.FillUserModel(response, user));
            return null;
        }

        private static string LoginOffline(UserModel user)
        {
            UserModel saved = SaveService.GetUser();

            // A saved user without host, user or name never logged in online, which is checked
            // before the offline permission and the credential match.
            if (string.IsNullOrEmpty(saved.Host) || string.IsNullOrEmpty(saved.User) || string.IsNullOrEmpty(saved.Name))
                return Texts.LoginService_NeverLoginOnline;
            if (!saved.HasOffline) return Texts.LoginService_OfflineDenied;
            if (saved.Host != user.Host || saved.User != user.User || saved.Pass != user.Pass)
                return Texts.LoginService__NotSameUser;

            Settings.UserModel = saved;
            return null;
        }
    }
}
