/*
 * Holds a login, a service name and its parameters as strings.
 */
using System;

namespace RpcClient.Rpc
{
    public class SocialLoginArgs
    {
        public String Login { get; set; }
        public String Service { get; set; }
        public String Params { get; set; }
    }
}
