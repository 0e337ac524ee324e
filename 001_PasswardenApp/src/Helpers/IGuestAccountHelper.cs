/*
 * Guest account on this device: check for, create and save, or remove its stored data, and get an
 * async login response when stored guest data exists.
 */
using System.Threading.Tasks;
using RpcClient.Rpc.DataObjects;

namespace Passwarden.App.Helpers
{
    public interface IGuestAccountHelper
    {
        string GuestEmail { get; }

        string GuestPassword { get; }

        Task<IResponseLogin> GetLoginResponseIfStoreGuestExist();

        GuestData InitializeAndSaveGuestData();

        bool IsGuestDataExist();

        void RemoveGuestDataFromDevice();
    }
}
