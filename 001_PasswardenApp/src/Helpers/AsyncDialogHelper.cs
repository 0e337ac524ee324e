/*
 * Lets callers await a modal WPF dialog as a task that finishes with its DialogResult.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Passwarden.App.Helpers
{
    public static class AsyncDialogHelper
    {
        public static Task<bool?> ShowAsync(this Window self)
        {
            if (self is null)
                throw new ArgumentNullException(nameof(self));

            var completion = new TaskCompletionSource<bool?>();
            // Queued with BeginInvoke so the task returns at once; it completes only when the
            // dialog closes.
            self.Dispatcher.BeginInvoke(
                new Action(() => completion.SetResult(self.ShowDialog())));
            return completion.Task;
        }
    }
}
