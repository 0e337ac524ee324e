/*
 * Read-only application identity: an integer Id and a System.Version value.
 */
using System;

namespace Passwarden.App.AppServices.DataServices
{
    public interface IApplicationInfo
    {
        int Id { get; }

        Version Version { get; }
    }
}
