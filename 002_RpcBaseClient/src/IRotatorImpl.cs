namespace RpcBase.Client
{
    using System;

    /// <summary>
    /// Rotator of base urls
    /// </summary>
    public interface IRotatorImpl
    {
        /// <summary>
        /// Change base Urls to next variant
        /// </summary>
        /// <returns>Result indicating whether operation was successful</returns>
        bool Next(int stopIndex);

        /// <summary>
        /// Index of current url set in urls array
        /// </summary>
        int CurrentUrlsIndex { get; }

        /// <summary>
        /// Suppress rotation until the returned object is disposed
        /// </summary>
        IDisposable SuppressRotate();
    }
}
