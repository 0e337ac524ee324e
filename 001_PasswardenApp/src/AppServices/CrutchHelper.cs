/*
 * Holds a shell size as a bindable property; Set raises change notification only when the new
 * value differs.
 */
using GalaSoft.MvvmLight;
using Passwarden.App.Helpers;
using System.Windows;

namespace Passwarden.App.AppServices
{
    public class CrutchHelper: ViewModelBase
    {
        private Size shellSize;
        public Size ShellSize
        {
            get => shellSize;
            set => Set(ref shellSize, value);
        }

    }

}
