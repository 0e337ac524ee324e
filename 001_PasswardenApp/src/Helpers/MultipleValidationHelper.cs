/*
 * Password checks for master-password forms. CreateMultipleValidationFields pairs four predicates
 * with localized labels for a live checklist. BeforeRequestValidation compares the typed password
 * with the confirmation PasswordBox and, on failure, reports an error through IRequestUIService
 * before returning false. BeforeRequestValidationChangePass adds a check that the new password
 * differs from the old one. The confirmation text is decoded into a pinned char buffer that is
 * zeroed on every exit.
 */
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using Passwarden.App.AppServices;
using System;
using Devolutions.Zxcvbn;
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.Models;

namespace Passwarden.App.Helpers
{
    public class MultipleValidationHelper
    {
        private static IRequestUIService requestUIService;

        /// <summary>
        /// Runs on first use of the class, so IRequestUIService must already be registered in
        /// SimpleIoc.
        /// </summary>
        static MultipleValidationHelper()
        {
            requestUIService = SimpleIoc.Default.GetInstance<IRequestUIService>();
        }

        /// <summary>
        /// Rule-checkboxes at first substring.
        /// </summary>
        /// <returns>Collection of rule-checkboxes</returns>
        public static ObservableCollection<MultipleValidationField> CreateMultipleValidationFields()
        {
            return new ObservableCollection<MultipleValidationField>
            {
                new MultipleValidationField(LengthBigger8ValidationRule, "AT_LEAST_8_CHARACTERS".GetLocalizedString()),
                new MultipleValidationField(LowerUpperValidationRule, "AUTH_LOWERCASE_AND_UPPERCASE".GetLocalizedString()),
                new MultipleValidationField(IncludingNumValidationRule, "AUTH_NUMBER".GetLocalizedString()),
                new MultipleValidationField(NotCommonlyUsed, "ENOUGH_COMPLEXITY".GetLocalizedString())
            };
        }

        private static bool LengthBigger8ValidationRule(char[] input)
        {
            // A length of exactly 8 passes.
            return input.Length >= 8;
        }

        private static bool LowerUpperValidationRule(char[] input)
        {
            // Uses Unicode case rules, so accented letters count, and at least one upper- and one
            // lowercase character are both required.
            return input.Any(char.IsUpper) && input.Any(char.IsLower);
        }

        private static bool IncludingNumValidationRule(char[] input)
        {
            // char.IsNumber accepts any Unicode numeric character, not only 0 to 9.
            return input.Any(char.IsNumber);
        }

        private static bool NotCommonlyUsed(char[] input)
        {
            // Empty input fails without calling Zxcvbn. Any score of 1 or more on its 0 to 4 scale
            // passes, so only a score of 0 fails.
            if (input.Length == 0)
            {
                return false;
            }

            return Zxcvbn.Evaluate(new string(input)).Score >= 1;
        }

        public static async Task<bool> BeforeRequestValidationChangePass(char[] inputPass, char[] inputOldPass, PasswordBox newPasswordBoxConfirm)
        {
            var baseReq = await BeforeRequestValidation(inputPass, newPasswordBoxConfirm);
            // The base check has already reported its own error, so its failure is returned as is.
            if (!baseReq)
            {
                return baseReq;
            }
            // Any difference in length or characters means the new password is acceptable; only an
            // exact match reaches the error below. Example: "Secret12" against "Secret13" differs
            // at index 7 and returns true.
            if (inputPass.Length != inputOldPass.Length)
            {
                return true;
            }
            for (int i = 0; i < inputPass.Length; i++)
            {
                if (inputPass[i] != inputOldPass[i])
                {
                    return true;
                }
            }

            await requestUIService.EndRequestUIUpdate(RequestUIHelper.MasterPassExistError, 9304, null);
            return false;
        }

        /// <summary>
        /// Main password cannot be confirmed if confirmation password 
        /// or main password is empty, master password must be equal confirmation password, 
        /// master password cannot start or end with a space and 
        /// only ASCII characters are supported.
        /// </summary>
        /// <param name="input">Master password</param>
        /// <param name="passwordBoxConfirm">Confirmation password</param>
        /// <returns>true if master password can confirmed</returns>
        public static async Task<bool> BeforeRequestValidation(char[] input, PasswordBox passwordBoxConfirm)
        {
            BeforeRequestValidationResult validationResult = BeforeRequestValidationRule(input, passwordBoxConfirm);
            if (validationResult == BeforeRequestValidationResult.PasswordsNotEqual)
            {
                await requestUIService.EndRequestUIUpdate(RequestUIHelper.PassNotEqualError, 9302, null);
            }
            else if (validationResult == BeforeRequestValidationResult.ContainsInvalidSymbol)
            {
                await requestUIService.EndRequestUIUpdate(RequestUIHelper.PassInvalidSymbError, 9303, null);
            }
            return validationResult == BeforeRequestValidationResult.None;
        }

        /// <summary>
        /// Results are checked in this order: empty input gives PasswordsNotEqual; a leading or
        /// trailing space gives ContainsInvalidSymbol even if the confirmation differs; a length
        /// mismatch or empty confirmation gives PasswordsNotEqual; then, index by index, a mismatch
        /// is reported before the non-ASCII test.
        /// </summary>
        private static BeforeRequestValidationResult BeforeRequestValidationRule(char[] input, PasswordBox passwordBoxConfirm)
        {
            if (input.Length == 0)
            {
                return BeforeRequestValidationResult.PasswordsNotEqual;
            }
            char[] buffConfirm = null;
            // A default GCHandle is not allocated, so finally can test IsAllocated when an
            // exception or early return happens before Alloc.
            var handle = new GCHandle();
            try
            {
                using (SecureString securePasswordConfirm = passwordBoxConfirm.SecurePassword)
                using (var encodedStrCfn = new DisposableString(securePasswordConfirm, false))
                {
                    // EncodedBytes are decoded as UTF-8 into a char array, which, unlike a string,
                    // can be wiped afterwards.
                    buffConfirm = Encoding.UTF8.GetChars(encodedStrCfn.EncodedBytes);
                    // Pinning keeps the garbage collector from moving the array and leaving
                    // unwiped copies behind.
                    handle = GCHandle.Alloc(buffConfirm, GCHandleType.Pinned);
                    if (input.First() == ' ' || input.Last() == ' ')
                    {
                        return BeforeRequestValidationResult.ContainsInvalidSymbol;
                    }
                    if (input.Length != buffConfirm.Length || buffConfirm.Length == 0)
                    {
                        return BeforeRequestValidationResult.PasswordsNotEqual;
                    }
                    for (int i = 0; i < input.Length; i++)
                    {
                        if (input[i] != buffConfirm[i])
                        {
                            return BeforeRequestValidationResult.PasswordsNotEqual;
                        }
                        // Example: "abé1" confirmed as "abé1" reaches index 2, where é is 233, and
                        // gives ContainsInvalidSymbol; confirmed as "abx1" it stops at the same
                        // index with PasswordsNotEqual instead.
                        if (input[i] > 127)
                        {
                            return BeforeRequestValidationResult.ContainsInvalidSymbol;
                        }
                    }
                    return BeforeRequestValidationResult.None;
                }
            }
            finally
            {
                // Runs on every return path inside try, including the early returns; the
                // empty-input return above happens before any buffer exists.
                if (buffConfirm != null)
                {
                    //clear char[]
                    for (int i = 0; i < buffConfirm.Length; i++)
                    {
                        buffConfirm[i] = '\0';
                    }
                }
                if (handle.IsAllocated)
                {
                    handle.Free();
                }
            }
        }

    }
}
