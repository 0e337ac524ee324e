/*
 * Typed settings store with two scopes, chosen by isCommon, which defaults to true: common, or per
 * CurrentUser. Get and Set work by name and can store the value serialized. GetDeserialized and
 * SetSerialized take no name, only the type and scope.
 */
using System.Threading.Tasks;

namespace Passwarden.App.AppServices
{
    public interface ISettings
    {
        string CurrentUser { get; set; }

        T Get<T>(string name);

        T Get<T>(string name, T defaultValue, bool isCommon = true, bool serialize = false);

        void Set<T>(string name, T data, bool isCommon = true, bool serialize = false);

        T GetDeserialized<T>(bool isCommon = true);

        T GetDeserialized<T>(T defaultValue, bool isCommon = true);

        void SetSerialized<T>(T data, bool isCommon = true);

        void LoadCommon();

        void LoadForCurrentUser();

        void ClearSettingsForUser();

        void AddOldSettingsFile<T>(string fileName, string key = null);

        Task Load();

        void WaitForSaveOperations();
    }
}
