/*
 * Pending action that holds a deep-clonable item and an async Job returning a bool.
 */
using System.Threading.Tasks;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.AppServices
{
    public interface UnsyncedAction
    {
        CustomDeepClonable ActionItem { get; }

        Task<bool> Job();
    }
}
