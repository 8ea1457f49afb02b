/*
 * Keeps the user's profile between runs: SaveUser writes each field under a fixed key, and GetUser
 * reads the same keys back into a new UserModel. Only the password goes to SecureStorage; both of
 * its async calls are blocked on synchronously.
 */
using VirtualCard.Helpers;
using VirtualCard.Models;

namespace VirtualCard.Services
{
    public static class SaveService
    {
        public static UserModel GetUser()
        {
            string host = Preferences.Get("UserHost", string.Empty)!;
            string user = Preferences.Get("UserUser", string.Empty)!;
            // A missing entry comes back null and becomes an empty string.
            string pass = SecureStorage.GetAsync("UserPass").GetAwaiter().GetResult() ?? string.Empty;
            string name = Preferences.Get("UserName", string.Empty)!;
            string cardId = Preferences.Get("CardId", string.Empty)!;
            bool hasOffline = Preferences.Get("HasOffline", false);
            bool canChangePass = Preferences.Get("CanChangePass", false);

            // With nothing stored yet, every string here is empty and both flags are false, so
            // callers get a blank user rather than null.
            UserModel u = new ()
            {
                Host = host,
                User = user,
                Pass = pass,
                Name = name,
                IdCard = cardId,
                HasOffline = hasOffline,
                CanChangePassword = canChangePass
            };

            u.HasPersonalLogo = Preferences.Get("UserHaveLogo", false);
            // The logo key is read only when the flag is set; otherwise PersonalLogo keeps
            // UserModel's default.
            if (u.HasPersonalLogo)
            {
                u.PersonalLogo = Preferences.Get("UserLogo", string.Empty)!;
            }

            u.HasPersonalColor = Preferences.Get("UserHaveColor", false);
            if(u.HasPersonalColor)
            {
                u.PersonalColor = Preferences.Get("UserColor", string.Empty)!;
            }

            return u;
        }


        public static void SaveUser(UserModel user)
        {
            Preferences.Set("UserHost", user.Host);
            Preferences.Set("UserUser", user.User);
            SecureStorage.SetAsync("UserPass", user.Pass).GetAwaiter().GetResult();
            // Drops any password under the same key in plain Preferences, so secure storage holds
            // the only copy.
            Preferences.Remove("UserPass");
            Preferences.Set("UserName", user.Name);
            Preferences.Set("CardId", user.IdCard);
            Preferences.Set("HasOffline", user.HasOffline);
            Preferences.Set("CanChangePass", user.CanChangePassword);

            if (user.HasPersonalLogo)
            {
                Preferences.Set("UserHaveLogo", true);
                Preferences.Set("UserLogo", user.PersonalLogo);
            }
            else
            {
                // Storing an empty logo overwrites one saved earlier; the colour branch below does
                // the same.
                Preferences.Set("UserHaveLogo", false);
                Preferences.Set("UserLogo", string.Empty);
            }

            if (user.HasPersonalColor)
            {
                Preferences.Set("UserHaveColor", true);
                Preferences.Set("UserColor", user.PersonalColor);
            }
            else
            {
                Preferences.Set("UserHaveColor", false);
                Preferences.Set("UserColor", string.Empty);
            }

            // set in settings
            Settings.UserModel = user;
        }
    }
}
