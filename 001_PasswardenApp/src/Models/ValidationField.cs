/*
 * Wraps one bound value and reports its validation error to WPF through IDataErrorInfo. The
 * message comes from a caller-supplied callback, and each check updates Isvalid and then raises
 * AfterValidationCallback.
 */
using System.ComponentModel;
using Passwarden.App.Helpers;

namespace Passwarden.App.Models
{
    public class ValidationField<T> : PropertyChangedBase, IDataErrorInfo
    {
        private bool isFirstInputChangedOccurred;

        private readonly OutAction<string> validationCallback;

        public event System.Action<ValidationField<T>> AfterValidationCallback;

        private T internalValue;

        public T Value {
            get { return internalValue; }
            set { this.Set(ref internalValue, value, "Value"); }
        }

        private bool isValid;

        public bool Isvalid {
            get { return isValid; }
            set {
                this.Set(ref isValid, value, "Isvalid");
            }
        }

        public ValidationField(OutAction<string> validationCallback)
        {
            this.validationCallback = validationCallback;
        }

        #region IDataErrorInfo

        /// <summary>
        /// The property name is ignored, so every queried name runs the same check. The first query
        /// returns null without calling the callback, leaving Isvalid false until the next query. A
        /// null callback leaves the message null, so the field counts as valid.
        /// </summary>
        string IDataErrorInfo.this[string PropertyName] {
            get {
                if (!isFirstInputChangedOccurred) {
                    isFirstInputChangedOccurred = true;
                    return null;
                }

                string errorMessage = null;
                validationCallback?.Invoke(out errorMessage);
                this.Isvalid = string.IsNullOrWhiteSpace(errorMessage);
                AfterValidationCallback?.Invoke(this);
                return errorMessage;
            }
        }

        /// <summary>
        /// The object-level error is always null, and only the indexer reports errors.
        /// </summary>
        string IDataErrorInfo.Error => null;
        #endregion
    }
}
