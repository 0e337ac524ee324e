/*
 * Holds one validation rule over a character array, together with its status and message for
 * binding. Validate runs the rule, updates the status, then raises AfterValidationCallback so
 * listeners can combine several fields.
 */
using System;
using Passwarden.App.Helpers;

namespace Passwarden.App.Models
{
    public class MultipleValidationField : PropertyChangedBase
    {
        private Predicate<char[]> validationCallback;
        private ValidationStatus validationStatus;
        private string validationMessage;

        public ValidationStatus ValidationStatus
        {
            get => validationStatus;
            set
            {
                Set(ref validationStatus, value);
            }
        }

        public string ValidationMessage
        {
            get => validationMessage;
            set
            {
                Set(ref validationMessage, value);
            }
        }

        public event Action<MultipleValidationField> AfterValidationCallback;

        public MultipleValidationField(Predicate<char[]> validationCallback, string validationMessage)
        {
            this.validationCallback = validationCallback;
            this.validationMessage = validationMessage;
        }

        public void Validate(char[] input, bool forseValidate = false)
        {
            // With no callback, the result is null and counts as a failure.
            bool? result = validationCallback?.Invoke(input);
            // A field still NotChanged only moves to Valid on success, so an untouched field never
            // shows an error unless forseValidate is set. For example, an unforced failure leaves
            // it NotChanged; a later success makes it Valid; after that, any failure makes it
            // Invalid.
            if (forseValidate || ValidationStatus != ValidationStatus.NotChanged)
            {
                ValidationStatus = (result.HasValue && result.Value) ? ValidationStatus.Valid : ValidationStatus.Invalid;
            }
            else if (ValidationStatus == ValidationStatus.NotChanged && result.HasValue && result.Value)
            {
                ValidationStatus = ValidationStatus.Valid;
            }
            // This is raised on every call, even when the status did not change.
            AfterValidationCallback?.Invoke(this);
        }
    }
}
