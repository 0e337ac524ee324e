/*
 * Looks up the current Windows user's names once, at construction, and exposes them through
 * properties that wait on that lookup. When Win7Hepler.GetOS returns true it queries
 * Windows.System.User; otherwise every name is an empty string.
 */
using Passwarden.App.Helpers;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Passwarden.App.AppServices.DataServices
{
    public sealed class UserInfoProvider : IUserInfo
    {
        private readonly Task<(string firstName, string lastName, string displayName)?> userInfo;
        public UserInfoProvider()
        {
            if (Win7Hepler.GetOS())
            {
                userInfo = GetUserInfo();
            }
            else
            {
                userInfo = GetUserInfoForWin7();
            }
        }

        /// <summary>
        /// Result blocks the caller until the lookup finishes; ConfigureAwait(false) in the lookup
        /// keeps a UI thread blocked here from deadlocking. When no matching user is found, each
        /// property is null.
        /// </summary>
        public string DisplayName => userInfo.Result?.displayName;

        public string FirstName => userInfo.Result?.firstName;
        public string LastName => userInfo.Result?.lastName;

        private async Task<(string firstName, string lastName, string displayName)?> GetUserInfoForWin7()
        {
            return ("", "", "");
        }
        private async Task<(string firstName, string lastName, string displayName)?> GetUserInfo()
        {
            try
            {
                var users = await Windows.System.User.FindAllAsync().AsTask().ConfigureAwait(false);
                // Picks the first user who is both locally authenticated and of the local-user
                // type.
                var localUser = users.FirstOrDefault(user => user.AuthenticationStatus == Windows.System.UserAuthenticationStatus.LocallyAuthenticated
                                                             && user.Type == Windows.System.UserType.LocalUser);
                if (localUser == null)
                {
                    return null;
                }

                var displayName = (await localUser.GetPropertyAsync(Windows.System.KnownUserProperties.AccountName).AsTask().ConfigureAwait(false)) as string;
                var firstName = (await localUser.GetPropertyAsync(Windows.System.KnownUserProperties.FirstName).AsTask().ConfigureAwait(false)) as string;
                var lastName = (await localUser.GetPropertyAsync(Windows.System.KnownUserProperties.LastName).AsTask().ConfigureAwait(false)) as string;

                // When the account name is empty, it falls back to the first and last names joined
                // by a space, so "Ann" and "Lee" give "Ann Lee"; if both are null, the result is a
                // single space.
                if(string.IsNullOrEmpty(displayName))
                {
                    displayName = firstName + " " + lastName;
                }

                return (firstName, lastName, displayName);
            }
            catch (Exception)
            {

            }
            // Reached only after an exception, and it returns empty strings rather than the null
            // used when no user matches.
            return ("", "", "");
        }
}
}
