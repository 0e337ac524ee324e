/*
 * Shows a modal open-file dialog synchronously and wraps the chosen path in an already completed
 * task. It returns an empty string when the dialog reports false.
 */
using Microsoft.Win32;
using System.Threading.Tasks;

namespace Passwarden.App.Helpers
{
    public static class FileDialogAsyncHelper
    {
        public static Task<string> ObtainTheFile(string defaultExtension = null, string filter = null)
        {
            var fileDialog = new OpenFileDialog { DefaultExt = defaultExtension, Filter = filter };
            if (fileDialog.ShowDialog() ?? true)
            {
                return Task.FromResult(fileDialog.FileName);
            }
            return Task.FromResult(string.Empty);
        }
    }
}
