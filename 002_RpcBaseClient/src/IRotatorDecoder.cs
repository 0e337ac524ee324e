namespace RpcBase.Client
{
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;

    public interface IRotatorDecoder
    {
        string DecryptString(string inputString, string jsonKeys);
    }
}
