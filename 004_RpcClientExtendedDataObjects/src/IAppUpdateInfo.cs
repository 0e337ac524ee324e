namespace RpcClientExtended.DataObjects
{

    /// <summary>
    /// Information about the update
    /// First few fields are checks for the user
    /// </summary>
    public interface IAppUpdateInfo
    {

        /// <summary>
        /// Is app update available
        /// </summary>
        bool UpdateAvailable { get; }


        /// <summary>
        /// A link for the update
        /// </summary>
        string UpdateUrl { get; }


        /// <summary>
        /// Version of the update
        /// </summary>
        string UpdateVersion { get; }


        /// <summary>
        /// What's new (for the next version)
        /// </summary>
        string WhatsNew { get; }


        /// <summary>
        /// File hash for the update (for further checking)
        /// </summary>
        string FileHash { get; }

    }
}
