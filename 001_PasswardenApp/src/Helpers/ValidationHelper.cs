using System.Text.RegularExpressions;

namespace Passwarden.App.Helpers
{
    public static class ValidationHelper
    {
        /// <summary>
        /// One @, no blanks, and a dot in the domain part, e.g. "a@b.co".
        /// </summary>
        private static readonly Regex EmailFormat = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s.]+$");

        public static bool IsEmailValid(string email)
        {
            return email != null && EmailFormat.IsMatch(email.Trim());
        }
    }
}
