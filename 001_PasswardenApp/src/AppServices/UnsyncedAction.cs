using RpcClient.Rpc.Extended;
using RpcClientExtended.DataObjects;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Passwarden.App.AppServices
{
    /// <summary>
    /// Pairs an item with the task that produces its synced copy; TryCount counts attempts.
    /// </summary>
    public class UnsyncedAction<T> : UnsyncedAction
        where T : CustomDeepClonable
    {
        public T Dest;
        public Func<Task<T>> Action;
        public int TryCount;
        public UnsyncedAction(T dest, Func<Task<T>> action)
        {
            Dest = dest;
            Action = action;
        }

        public CustomDeepClonable ActionItem
        {
            get { return Dest; }
        }

        /// <summary>
        /// Runs the action once and takes its result into Dest; an action that gives nothing
        /// returns false. Exceptions reach the caller.
        /// </summary>
        public async Task<bool> Job()
        {
            TryCount++;
            var result = await Action();
            if (result == null)
            {
                return false;
            }
            Dest.MemberClone(result);
            return true;
        }
    }
}
