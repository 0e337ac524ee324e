/*
 * Exception type that carries an RpcClient status code alongside its message; the code stays
 * settable after construction.
 */
using RpcClient;
using System;

namespace Passwarden.App.AppServices
{
    public class CryptoException : Exception
    {
        public CryptoException(string message, StatusCode code) : base(message)
        {
            StatusCode = code;
        }
        public StatusCode StatusCode { get; set; }


    }
}
