using GalaSoft.MvvmLight;

namespace Passwarden.App.Helpers
{
    /// <summary>
    /// Base of the app's bindable models: MVVM Light's ObservableObject under the name its callers
    /// use, with a hook to let go of what an object holds before it is dropped.
    /// </summary>
    public abstract class PropertyChangedBase : ObservableObject
    {
        public virtual void Clear()
        {
        }
    }
}
