using System.Threading.Tasks;
using RpcClient.Rpc.Extended;

namespace RpcClientExtended.Stores
{
    /// <summary>
    /// The signed-in account's record on the services side. The server keeps one for every
    /// account it answers a status for, on the account's own plan, so asking for the status makes
    /// it where there is none yet (an account that has just left a family).
    /// </summary>
    public class RpcIdentityStore
    {
        private readonly IRpcServiceExtended rpcService;

        public RpcIdentityStore(IRpcServiceExtended rpcService)
        {
            this.rpcService = rpcService;
        }

        public Task CreateUserIfNotExist()
        {
            return rpcService.GetAccountStatusAsync(false);
        }
    }
}
