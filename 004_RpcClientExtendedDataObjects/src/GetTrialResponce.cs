using RpcClient.Rpc.DataObjects;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// Reply with the trial details of a plan; no member is read by the app.
    /// </summary>
    public class GetTrialResponce : ResponseBase
    {
    }
}
