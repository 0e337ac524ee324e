// Stand-in for the maker's sign-in UI library: the page host the shell navigates to, the page and
// shared models it is handed, and the library's string lookup (it ships no string table, so a key
// reads as itself).
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using UAM_WPF.Models;

namespace UAM_WPF
{
    /// <summary>The page host: shows the page model it is navigated with.</summary>
    public class UAMPageContainer : UserControl
    {
        public void OnNavigated(object param) => DataContext = param as UAMPageModel;
    }
}

namespace UAM_WPF.Models
{
    /// <summary>The sign-in pages' model: which page is open, as its type's full name.</summary>
    public class UAMPageModel
    {
        public string GetOpenedContentType { get; set; }
    }

    /// <summary>What the sign-in pages share: the request state shown by their loader.</summary>
    public class UAMSharedModel : INotifyPropertyChanged
    {
        private bool isRequesting, preventKSLoaderAnimation;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsRequesting { get => isRequesting; set => Set(ref isRequesting, value); }

        public bool PreventKSLoaderAnimation { get => preventKSLoaderAnimation; set => Set(ref preventKSLoaderAnimation, value); }

        private void Set(ref bool field, bool value, [CallerMemberName] string name = null)
        {
            if (field == value)
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}

namespace UAM_WPF.Helpers
{
    public static class StringExtensions
    {
        public static string GetUAMLocalizedString(this string key) => key;

        public static string GetUAMLocalizedStringWithArg(this string key, string arg) => key;
    }
}
