/*
 * Two string lookups; the second also takes one extra value.
 */
namespace RpcClient.Rpc
{
    public interface IRpcServiceLocalizer
    {
        string GetLocalized(string arg);
        string GetLocalizedWithArg(string arg, string value);
    }
}
