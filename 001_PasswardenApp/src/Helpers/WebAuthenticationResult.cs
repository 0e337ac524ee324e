namespace Passwarden.App.Helpers
{
    /// <summary>
    /// What the sign-in window gave back: the address it ended on (ResponseData), the HTTP error it
    /// met, if any, and how it ended.
    /// </summary>
    public class WebAuthenticationResult
    {
        public WebAuthenticationResult(string responseData, uint responseErrorDetail, WebAuthenticationStatus responseStatus)
        {
            ResponseData = responseData;
            ResponseErrorDetail = responseErrorDetail;
            ResponseStatus = responseStatus;
        }

        public string ResponseData { get; }

        public uint ResponseErrorDetail { get; }

        public WebAuthenticationStatus ResponseStatus { get; }
    }
}
