using System;

namespace RpcBase.Client
{
    class TransactOperation : IDisposable
    {
        private Action endTransactAction;
        
        public TransactOperation(Action endTransactAction)
        {
            this.endTransactAction = endTransactAction ?? throw new ArgumentNullException(nameof(endTransactAction));
        }

        public void Dispose()
        {
            this.endTransactAction?.Invoke();
            this.endTransactAction = null;
        }
    }
}
