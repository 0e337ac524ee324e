/*
 * Plain account data: status, user info, auto-login address and login. IsGuestAccount returns
 * false on every read.
 */
using RpcClient.Rpc.DataObjects;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models{
    public class StorageAccount{
        public IAccountStatus AccountStatus { get; set; }

        public ResponseUserInfo UserInfo { get; set; }

        public string AutoLoginUrl { get; set; }

        public string Login { get; set; }

        public bool IsGuestAccount => false;
    }
}
