namespace RpcBase.Client
{
    /// <summary>
    /// Thrown when the server rejects the session (HTTP 401).
    /// </summary>
    public class SessionException : System.Exception
    {
    }
}
