using System;
using Passwarden.App.Helpers;

namespace Passwarden.App.Models
{
    /// <summary>
    /// One address typed into an invite form; it is checked as it is typed.
    /// </summary>
    public class InviteItem : PropertyChangedBase
    {
        private string email;
        public string Email
        {
            get { return email; }
            set
            {
                Set(ref email, value);
                IsValid = ValidationHelper.IsEmailValid(email);
                AfterVailidation?.Invoke();
            }
        }

        private bool isValid;
        public bool IsValid
        {
            get { return isValid; }
            set { Set(ref isValid, value); }
        }

        public event Action AfterVailidation;
    }
}
