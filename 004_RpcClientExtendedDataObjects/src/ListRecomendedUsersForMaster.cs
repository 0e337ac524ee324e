using RpcClient.Rpc.DataObjects;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// Reply listing users recommended to the team master; no member is read by the app.
    /// </summary>
    public class ListRecomendedUsersForMaster : ResponseBase
    {
    }
}
