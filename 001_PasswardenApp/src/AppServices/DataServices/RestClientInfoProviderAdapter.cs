/*
 * Adapts device, user and application info to the request-building interface by forwarding each
 * property on every read, so nothing is cached here. ServiceKey is a constant.
 */
using RpcClient.Rpc.RequestBuilding;
using System;

namespace Passwarden.App.AppServices.DataServices
{
    public class RestClientInfoProviderAdapter : IRestClientInfoProvider
    {
        private readonly IDeviceInfo deviceInfo;
        private readonly IUserInfo userInfo;
        private readonly IApplicationInfo applicationInfo;

        public RestClientInfoProviderAdapter(
            IDeviceInfo deviceInfo,
            IUserInfo userInfo,
            IApplicationInfo applicationInfo)
        {
            this.deviceInfo = deviceInfo;
            this.userInfo = userInfo;
            this.applicationInfo = applicationInfo;
        }

        public string DeviceId => deviceInfo.DeviceId;
        public string DeviceModel => deviceInfo.DeviceModel;
        public string Device => deviceInfo.Device;
        public string Platform => deviceInfo.Platform;
        public Version PlatformVersion => deviceInfo.PlatformVersion;

        public int ApplicationId => applicationInfo.Id;
        public string ApplicationVersion => applicationInfo.Version.ToString();

        public string UserFirstName => userInfo.FirstName;
        public string UserLastName => userInfo.LastName;

        public string ServiceKey => "com.zalsator.passwarden";
    }
}
