/*
 * Exception carrying only an int ResponseCode; no message reaches the base Exception.
 */
namespace RpcClient.Rpc
{
    using System;

    public class InvalidSessionException : Exception
    {
        public int ResponseCode { get; }

        public InvalidSessionException(int code)
        {
            this.ResponseCode = code;
        }
    } 
}
