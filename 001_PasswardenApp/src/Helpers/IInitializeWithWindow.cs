/*
 * IUnknown-based COM interface bound by its fixed GUID; Initialize hands an object an owner window
 * handle. The GUID and the method layout must stay as declared for COM to bind.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Passwarden.App.Helpers
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("3E68D4BD-7135-4D10-8018-9FB6D9F33FA1")]
    public interface IInitializeWithWindow
    {
        void Initialize(IntPtr hwnd);
    }
}
