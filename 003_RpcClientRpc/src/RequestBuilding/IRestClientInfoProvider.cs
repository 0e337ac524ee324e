/*
 * Supplies device, platform, application and user details; PlatformVersion is a System.Version
 * rather than a string like the other descriptive members.
 */
using System;

namespace RpcClient.Rpc.RequestBuilding
{
    public interface IRestClientInfoProvider
    {
        string DeviceId { get; }

        string DeviceModel { get; }

        string Device { get; }
        string Platform { get; }
        Version PlatformVersion { get; }

        int ApplicationId { get; }
        string ApplicationVersion { get; }

        string UserFirstName { get; }
        string UserLastName { get; }
        string ServiceKey { get; }
    }
}
