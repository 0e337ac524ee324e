/*
 * Supplies a fixed application id and the executing assembly's version, copied part by part into a
 * new Version instance.
 */
using System;
using System.Reflection;

namespace Passwarden.App.AppServices.DataServices
{
    public sealed class ApplicationInfoProvider : IApplicationInfo
    {
        public ApplicationInfoProvider()
        {
            Id = 195;

            var version = Assembly.GetExecutingAssembly().GetName().Version;
            Version = new Version(version.Major, version.Minor, version.Build, version.Revision);
        }
        public int Id { get; }
        public Version Version { get; }
    }
}
