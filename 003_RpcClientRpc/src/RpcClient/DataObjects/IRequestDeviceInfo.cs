namespace RpcClient.DataObjects
{
    /// <summary>
    /// Marks the request that asks for the account's device list.
    /// </summary>
    public interface IRequestDeviceInfo
    {
    }
}
