using System;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// Interface for the clonable object
    /// In the majority of cases - we don't need just a simple clone - we need a thing that knows how to clone
    /// itself without messing with a real object
    /// </summary>
    public interface CustomDeepClonable
    {

        /// <summary>
        /// Clones the member if the member class doesn't have any encrypted fields
        /// </summary>
        /// <param name="clonable">Object to clone into</param>
        void MemberClone(CustomDeepClonable clonable);


        /// <summary>
        /// Clones the member if the member class has encrypted fields
        /// </summary>
        /// <param name="cryptoDelegate">delegate using which we have to decrypt</param>
        void MemberClone(CustomDeepClonable clonable, Func<string, string, string> cryptoDelegate);

    }
}
