namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// Imported with "using static" by the app; it uses no constant from it, so it is empty.
    /// </summary>
    public static class RpcConsts
    {
    }
}
