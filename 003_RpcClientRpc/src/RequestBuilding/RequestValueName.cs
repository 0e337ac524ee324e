/*
 * Names values a request can carry; Locale and TimeZone have no IRestClientInfoProvider
 * counterpart.
 */
using System;

namespace RpcClient.Rpc.RequestBuilding
{
    public enum RequestValueName
    {
        DeviceId,
        DeviceModel,
        Device,
        Platform,
        PlatformVersion,
        UserFirstName,
        UserLastName,
        AppVersion,
        Locale,
        TimeZone,
        Service
    }
}
