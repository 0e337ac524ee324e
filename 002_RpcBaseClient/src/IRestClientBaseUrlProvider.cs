namespace RpcBase.Client
{
    public interface IRestClientBaseUrlProvider
    {
        string GetBaseUrl(object key);

        void SetBaseUrls((string, string, string) tuple);
    }
}
