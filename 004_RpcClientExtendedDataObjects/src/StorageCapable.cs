using System;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// Special interface that covers the Onclick handler for the record
    /// </summary>
    public interface StorageCapable : CustomDeepClonable
    {

        /// <summary>
        /// If we have error storing the record (plugin/autorun) - we set this as true
        /// So record would not change it's hash and the record turns red as signal that full sync needs to happen (restart of the app)
        /// </summary>
        bool StoredWithError { get; set; }


        /// <summary>
        /// On data updated - handler to be invoked by the record so plugin/other third party can store the record
        /// </summary>
        Action DataUpdated { get; }

    }
}
