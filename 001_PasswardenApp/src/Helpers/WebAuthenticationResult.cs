namespace Passwarden.App.Helpers
{
    /// <summary>
    /// What a web sign-in ended with: the callback address reached (with its query), an error
    /// code and the status.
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
