/*
 * Read-only user name parts: first name, last name and a separate display name.
 */
namespace Passwarden.App.AppServices.DataServices
{
    public interface IUserInfo
    {
        string FirstName { get; }

        string LastName { get; }

        string DisplayName { get; }
    }
}
