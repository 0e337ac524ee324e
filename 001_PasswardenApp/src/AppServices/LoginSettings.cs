/*
 * Serializable holder for a login, with Social and OneTime flags left false until set.
 */
namespace Passwarden.App.AppServices
{
    [System.Serializable]
    public class LoginSettings
    {
        public LoginSettings(string login)
        {
            Login = login;
        }

        public string Login { get; set; }
        public bool Social { get; set; }
        public bool OneTime { get; set; }
    }
}
