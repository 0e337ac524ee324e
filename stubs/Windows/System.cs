// Stand-in for the Windows Runtime system, clipboard, e-mail and region services the app calls,
// answered from what the process can see: its user, the OS version, the current region, and
// the WPF clipboard.
using System;
using System.Collections.Generic;
using System.Globalization;
using Windows.Foundation;

namespace Windows.System
{
    public enum UserAuthenticationStatus
    {
        LocallyAuthenticated
    }

    public enum UserType
    {
        LocalUser
    }

    public static class KnownUserProperties
    {
        public static string AccountName
        {
            get { return "AccountName"; }
        }
        public static string FirstName
        {
            get { return "FirstName"; }
        }
        public static string LastName
        {
            get { return "LastName"; }
        }
    }

    /// <summary>
    /// The one user is the one running the process; names it cannot know are empty.
    /// </summary>
    public sealed class User
    {
        private User()
        {
        }

        public UserAuthenticationStatus AuthenticationStatus
        {
            get { return UserAuthenticationStatus.LocallyAuthenticated; }
        }

        public UserType Type
        {
            get { return UserType.LocalUser; }
        }

        public static IAsyncOperation<IReadOnlyList<User>> FindAllAsync()
        {
            return AsyncOperation<IReadOnlyList<User>>.FromResult(new[] { new User() });
        }

        public IAsyncOperation<object> GetPropertyAsync(string value)
        {
            return AsyncOperation<object>.FromResult(value == KnownUserProperties.AccountName ? Environment.UserName : "");
        }
    }
}

namespace Windows.System.Profile
{
    public static class AnalyticsInfo
    {
        public static AnalyticsVersionInfo VersionInfo { get; } = new AnalyticsVersionInfo();
    }

    public sealed class AnalyticsVersionInfo
    {
        internal AnalyticsVersionInfo()
        {
        }

        /// <summary>
        /// The OS version's four parts, 16 bits each from the highest, as a decimal number.
        /// </summary>
        public string DeviceFamilyVersion
        {
            get
            {
                var version = Environment.OSVersion.Version;
                ulong Part(int value)
                {
                    return (ulong)Math.Max(value, 0) & 0xFFFF;
                }
                return (Part(version.Major) << 48 | Part(version.Minor) << 32 | Part(version.Build) << 16 | Part(version.Revision)).ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}

namespace Windows.ApplicationModel.DataTransfer
{
    public sealed class DataPackage
    {
        internal string Text { get; private set; }

        public void SetText(string value)
        {
            Text = value;
        }
    }

    /// <summary>
    /// Hands the package's text on to the WPF clipboard.
    /// </summary>
    public static class Clipboard
    {
        public static void SetContent(DataPackage content)
        {
            global::System.Windows.Clipboard.SetText(content.Text ?? "");
        }
    }
}

namespace Windows.ApplicationModel.Email
{
    public sealed class EmailAttachment
    {
    }
}

namespace Windows.Globalization
{
    public sealed class GeographicRegion
    {
        public string CodeTwoLetter
        {
            get { return RegionInfo.CurrentRegion.TwoLetterISORegionName; }
        }
    }
}
