/*
 * Implements IGuestAccountHelper with no guest account: the guest credentials are null,
 * IsGuestDataExist always reports false and removing guest data does nothing.
 */
using RpcClient.Rpc.DataObjects;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Passwarden.App.Helpers
{
	public class GuestAccountHelperSA : IGuestAccountHelper
	{
		public string GuestEmail => null;

		public string GuestPassword => null;

		public Task<IResponseLogin> GetLoginResponseIfStoreGuestExist()
		{
			System.Diagnostics.Debugger.Break();
			throw new System.NotImplementedException();
		}

		public GuestData InitializeAndSaveGuestData()
		{
			System.Diagnostics.Debugger.Break();
			throw new System.NotImplementedException();
		}

		public bool IsGuestDataExist()
		{
			return false;
		}

		public void RemoveGuestDataFromDevice()
		{
		}
	}
}
