/*
 * Looks up a DrawingImage in the application resources by key. It returns null for a blank key, a
 * missing key or a resource of another type.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Passwarden.App.Helpers
{
    public static class IconsHelper
    {
        public static DrawingImage GetDrawingImage(string key)
        {
            if (!String.IsNullOrWhiteSpace(key))
            {
                return Application.Current.Resources[key] as DrawingImage;
            }
            return null;
        }
    }
}
